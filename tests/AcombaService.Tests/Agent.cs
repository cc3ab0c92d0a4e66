using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Amazon.SQS;
using Amazon.SQS.Model;
using Newtonsoft.Json.Linq;
using Utilities.SQS;
using Xunit;

namespace AcombaService.Tests
{
    /// <summary>
    /// The agent as the program runs it: a Service started on its own thread, with the config that
    /// test.sh writes beside it, against moto and the command-server stand-in that test.sh starts.
    /// </summary>
    public class Agent
    {
        public static readonly string ServerUrl = "http://127.0.0.1:" + Environment.GetEnvironmentVariable("SERVER_PORT");
        public readonly IAmazonSQS Sqs = AwsClientManager.get().getAmazonSQS();
        public readonly Service Service = new Service();
        public readonly string QueueUrl;

        public Agent()
        {
            new Thread(Service.Start) { IsBackground = true }.Start();
            // The config is posted once the queue is purged, right before polling starts.
            Until(() => Posted("/Config").Count > 0);
            QueueUrl = Server("/QueueUrl");
        }

        public static string Server(string path)
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("agent:agent-secret"));
                return web.DownloadString(ServerUrl + path);
            }
        }

        /// <summary>
        /// What the command server received under a path.
        /// </summary>
        public static List<JToken> Posted(string path)
        {
            return JArray.Parse(Server("/posted?path=" + path)).Select(p => p["body"]).ToList();
        }

        public static void Until(Func<bool> done)
        {
            for (var deadline = DateTime.Now.AddSeconds(60); !done(); Thread.Sleep(200))
                if (DateTime.Now > deadline) throw new TimeoutException();
        }

        public string NewQueue(Dictionary<string, string> tags = null)
        {
            return Sqs.CreateQueue(new CreateQueueRequest { QueueName = "responses-" + Guid.NewGuid().ToString("N"), Tags = tags }).QueueUrl;
        }

        /// <summary>
        /// Puts a request on the agent's queue, answered on a new response queue whose URL it returns.
        /// </summary>
        public string Send(string requestType, object request, string responseQueue = null)
        {
            var body = JObject.FromObject(request);
            body["ResponseQueueUrl"] = responseQueue ?? NewQueue();
            SendRaw(requestType, body.ToString());
            return (string)body["ResponseQueueUrl"];
        }

        public void SendRaw(string requestType, string body)
        {
            var message = new SendMessageRequest(QueueUrl, body);
            message.MessageAttributes["RequestType"] = new MessageAttributeValue { DataType = "String", StringValue = requestType };
            Sqs.SendMessage(message);
        }

        /// <summary>
        /// The messages of a response queue, up to the first one for which last holds.
        /// </summary>
        public List<Message> Receive(string queue, Func<Message, bool> last)
        {
            var all = new List<Message>();
            Until(() =>
            {
                var request = new ReceiveMessageRequest(queue) { WaitTimeSeconds = 1, MaxNumberOfMessages = 10 };
                request.MessageAttributeNames.Add("All");
                foreach (var m in Sqs.ReceiveMessage(request).Messages)
                {
                    all.Add(m);
                    Sqs.DeleteMessage(queue, m.ReceiptHandle);
                }
                return all.Any(last);
            });
            return all;
        }

        /// <summary>
        /// The one answer to a request, with its status attribute.
        /// </summary>
        public JObject Answer(string queue, out string status)
        {
            var message = Receive(queue, m => true).Single();
            status = message.MessageAttributes["status"].StringValue;
            return JObject.Parse(message.Body);
        }

        public JObject Answer(string queue)
        {
            return Answer(queue, out _);
        }

        /// <summary>
        /// The entities a sync streamed, and the total its DONE message gave.
        /// </summary>
        public List<JObject> Streamed(string queue, out int total)
        {
            var messages = Receive(queue, m => m.Body == "DONE");
            var done = messages.Single(m => m.Body == "DONE");
            Assert.Equal("COMPLETED", done.MessageAttributes["status"].StringValue);
            total = int.Parse(done.MessageAttributes["total"].StringValue);
            return messages.Where(m => m != done).Select(m => JObject.Parse(m.Body)).ToList();
        }

        /// <summary>
        /// An invoicing card as the company holds it.
        /// </summary>
        public static AcoSDK.Transaction027 Card(int cp)
        {
            var transaction = new AcoSDK.Transaction027();
            Assert.Equal(0, transaction.GetCard(cp));
            return transaction;
        }
    }

    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<Agent>
    {
    }
}
