using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using AcombaService.Configuration;
using AcombaService.SDK;
using AcombaService.SQS.Processors;
using Amazon.SQS.Model;
using Utilities;
using Utilities.Http;
using Utilities.SQS;
using AcombaService.SQS;
using Utilities.SQS.Requests;
using Utilities.Responses;
using log4net;
using Amazon.SQS;

namespace AcombaService
{
    public class Service
    {
        log4net.ILog log;


        /// <summary>
        /// Pause after PollSqs returns, before the loop checks shutdown again.
        /// </summary>
        private static readonly int NEXT_POLL_DELAY_SECONDS = 5;
        
        /// <summary>
        /// Waits in seconds after consecutive polling failures; the last value repeats once the
        /// table is used up.
        /// </summary>
        private static readonly int[] RETRY_DELAYS_SECONDS = { 5, 15, 30, 60, 2 * 60, 5 * 60, 10 * 60 };
       
        /// <summary>
        /// HTTP 401, 403 and 404 end the process instead of being retried.
        /// </summary>
        private static readonly HttpStatusCode[] FATAL_HTTP_STATUS_CODES = { HttpStatusCode.Unauthorized, HttpStatusCode.Forbidden, HttpStatusCode.NotFound, };
        public static readonly string VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Minimum gap between two configuration posts.
        /// </summary>
        private static readonly TimeSpan DELAY_BETWEEN_CONFIG_SENT_TO_PL = TimeSpan.FromMinutes(5);

        public Config Config { get; set; }

        public static readonly string PLIVE_SYNC_SERVICE_NAME = "AlviLix - Acomba Agent";
        public static readonly string PLIVE_MODULE_NAME = "acombaAsync";

        /// <summary>
        /// Processors keyed by class name, the same name that GetSqsProcessor builds from the
        /// request type.
        /// </summary>
        private Dictionary<string, SQSProcessor> processors = new Dictionary<string, SQSProcessor>();

        private DateTime _lastConfigSentTime = DateTime.MinValue;

        /// <summary>
        /// Read by both polling loops; Stop sets it, and a fatal HTTP status sets it before
        /// exiting.
        /// </summary>
        private bool shutdown = false;
                

        public Service()
        {
            this.Config = Config.ReadFromXmlFile(null);
            // The SDK is initialized before logging and before SQSSender, which is given the SDK
            // version.
            SDKWrapper.Instance.InitializeSDK(this.Config);

            InitializeLog4Net(this.Config);            
            log = LogManager.GetLogger(typeof(Service));
            SQSSender.Instance.Initialize(this.Config.PLive, VERSION, SDKWrapper.Instance.GetVersion());
            S3Utils.Instance.Initialize("progression-temp");
        }

        public void Stop()
        {
            // Only raises the flag: a receive in progress can still wait up to 20 seconds, and
            // request threads that have already started keep running.
            shutdown = true;
        }

        public void Start()
        {
            int retryCount = 0;
            log.Info(string.Format("Starting service {0} ...", PLIVE_SYNC_SERVICE_NAME));

            string queueUrl = null;
            InitProcessors();
            while (!shutdown)
            {
                try
                {
                    // The URL is fetched again on each pass until one call succeeds, and the purge
                    // is attempted right after that; later retries reuse the URL and do not purge
                    // again.
                    if (queueUrl == null)
                    {
                        queueUrl = GetQueueUrl();
                        SQSUtils.PurgeQueue(queueUrl);
                    }

                    
                    PollSqs(queueUrl);


                    // PollSqs returns only once shutdown is set, so this reset and the sleep below
                    // happen only on a stop, not between polls.
                    retryCount = 0;

                }
                catch (Exception e)
                {

                    if (e is WebException webEx)
                    {
                        // A WebException without an HTTP response keeps the status OK and is
                        // therefore retried.
                        var code = HttpStatusCode.OK;
                        if (webEx.Response is HttpWebResponse httpWebResponse)
                        {
                            code = httpWebResponse.StatusCode;
                            log.Error(string.Format("Server returned error : {0}", code), e);
                        }

                        if (FATAL_HTTP_STATUS_CODES.Contains(code))
                        {
                            log.Error("Unauthorized access to Progression. Please check your credentials or contact Progression Support. Agent will now close.");
                            shutdown = true;
                            Environment.Exit(1);
                        }
                        
                    }
                    else
                    {
                        log.Error("Unable to poll progression", e);
                    }

                    retryCount++;
                    // The count picks the delay: failure 1 waits 5 seconds, failure 3 waits 30,
                    // and failure 7 and every later one wait 600.
                    var delaySeconds = RETRY_DELAYS_SECONDS[Math.Min(RETRY_DELAYS_SECONDS.Length, retryCount) - 1];
                    log.Info(string.Format("Retrying in {0} seconds...", delaySeconds));

                    Thread.Sleep(delaySeconds*1000);

                    continue;
                }


                Thread.Sleep(NEXT_POLL_DELAY_SECONDS * 1000);

            }
            
        }

        private void InitProcessors()
        {
            AddProcessor(new SyncClientProcessor(this));
            AddProcessor(new SyncPaymentTermProcessor(this));
            AddProcessor(new SyncProductGroupProcessor(this));
            AddProcessor(new SyncProductProcessor(this));
            AddProcessor(new SyncProjectProcessor(this));
            AddProcessor(new SyncSalesRepProcessor(this));
            AddProcessor(new SyncTaxExceptionProcessor(this));
            AddProcessor(new SyncTaxGroupProcessor(this));
            AddProcessor(new SyncTerritoryProcessor(this));
            AddProcessor(new TestRequestProcessor(this));
            AddProcessor(new CreateInvoiceRequestProcessor(this));
            AddProcessor(new SaveOrderRequestProcessor(this));
            AddProcessor(new ImportOrdersRequestProcessor(this));
        }

        private void AddProcessor(SQSProcessor processor)
        {
            if (processors == null)
                processors = new Dictionary<string, SQSProcessor>();

            // Dictionary.Add throws if a second processor has the same class name.
            processors.Add(processor.GetType().Name, processor);
        }

        private void PollSqs(string queueUrl)
        {
            var sqsClient = AwsClientManager.get().getAmazonSQS();
            var queueRequest = CreateQueueRequest(queueUrl);
            

            // Runs once per call to PollSqs, that is at start and after each retry, and
            // DELAY_BETWEEN_CONFIG_SENT_TO_PL limits it further.
            SendConfigToProgression();

            while (!shutdown)
            {

                // Long polling waits up to 20 seconds, so an empty batch just loops back to
                // receive again.
                var msgs = sqsClient.ReceiveMessage(queueRequest).Messages;

                if (msgs.Count == 0)
                {
                    continue;
                }

                log.Info(string.Format("Sqs {0} messages received", msgs.Count));

                foreach (var message in msgs)
                {
                    // The message is deleted before its type is checked or its body read.
                    sqsClient.DeleteMessage(new DeleteMessageRequest(queueUrl, message.ReceiptHandle));

                    string type = message.MessageAttributes["RequestType"].StringValue;
                    if (string.IsNullOrWhiteSpace(type))
                    {
                        var warning = "Empty request type!";
                        log.Error(warning);
                        // A blank type throws out of PollSqs into Start's retry handling, leaving
                        // the rest of the batch unprocessed.
                        throw new Exception(warning);
                    }

                    var messageBody = message.Body;
                    if (messageBody.StartsWith("s3://"))
                    {
                        // body is a reference to a payload in S3.
                        var uri = message.Body;
                        // The payload is read and then removed from S3 before the worker thread
                        // starts.
                        messageBody = S3Utils.Instance.ReadFromS3(uri);
                        S3Utils.Instance.DeleteInS3(uri);
                    }

                    // Each request runs on its own thread so receiving continues without waiting;
                    // anything that escapes ProcessSqsRequest is only logged.
                    new Thread(o =>
                    {
                        try
                        {
                            log.Info(string.Format("Message received : RequestType: `{0}` `{1}`", type, messageBody));
                            ProcessSqsRequest(type, messageBody);
                        }
                        catch (Exception e)
                        {
                            log.Error("Error processing request", e);
                        }
                    
                    }).Start();

                }
            }
        }

        private ReceiveMessageRequest CreateQueueRequest(string queueUrl)
        {
            var queueRequest = new ReceiveMessageRequest(queueUrl)
            {
                WaitTimeSeconds = 20,
                MaxNumberOfMessages = 10
            };
            // "All" asks SQS to return every message attribute, which the RequestType lookup
            // needs.
            queueRequest.MessageAttributeNames.Add("All");
            return queueRequest;
        }

        private string GetQueueUrl()
        {
            // Configuration is read again from the XML file rather than taken from Config.
            var config = Config.ReadFromXmlFile(null);
            
            string queue = HttpUtils.SendToProgression(config.PLive, "GET", "QueueUrl", null, VERSION, null);

            log.Info(string.Format("PLIVE queue URL : {0}", queue));

            return queue;
        }

        private void SendConfigToProgression()
        {
            // Skips the post until 5 minutes have passed since the last completed one; the first
            // call always sends, because the last time starts at DateTime.MinValue.
            if (DateTime.Now - _lastConfigSentTime < DELAY_BETWEEN_CONFIG_SENT_TO_PL)
                return;

            var config = new AcombaService.Model.Config()
            {
                AcombaExecutable = this.Config.Acomba.Executable,
                DataPath = this.Config.Acomba.DataPath
            };

            var body = JSonConverter.ConvertObjectToJSon(config);

            if (log.IsDebugEnabled)
            {
                log.Debug(body);
            }
            HttpUtils.SendToProgression(this.Config.PLive, "POST", "/Config", SDKWrapper.Instance.GetVersion(), VERSION, body);

            _lastConfigSentTime = DateTime.Now;
        }

        private void ProcessSqsRequest(string requestType, string body)
        {
            try
            {
                UpdateLogLevelFromRequestBody(body);

                var processor = GetSqsProcessor(requestType, body);

                processor.Execute(body);
            }
            catch (Exception e)
            {
                // The failure goes back to the request's ResponseQueueUrl with its JobStatusId; if
                // the body cannot be parsed here, the exception reaches the thread's handler and
                // is only logged.
                var queueRequest = JSonConverter.ConvertJSonToObject<BaseRequest>(body);
                SQSSender.Instance.SendResponse(queueRequest.ResponseQueueUrl, new BaseResponse(e), queueRequest.JobStatusId);
                
            }
        }

        private void UpdateLogLevelFromRequestBody(string body)
        {
            // A body that fails to parse only logs an error here; the processor lookup still runs.
            try
            {
                var request = JSonConverter.ConvertJSonToObject<BaseRequest>(body);
                LogUtils.SetLogLevelDebug(request.Debug);
            }
            catch (Exception e)
            {
                log.Error("Unable to update log level", e);
            }
        }

        private SQSProcessor GetSqsProcessor(string requestType, string body)
        {
            // Key examples: "CreateInvoiceRequest" gives "CreateInvoiceRequestProcessor", and a
            // SyncRequest with EntityName "Client" gives "SyncClientProcessor".
            var processorKey = string.Format("{0}Processor", requestType);
            if (requestType.Equals("SyncRequest"))
            {
                var syncRequest = JSonConverter.ConvertJSonToObject<SyncRequest>(body);
                processorKey = string.Format("Sync{0}Processor", syncRequest.EntityName);
            }
            

            // An unknown key throws NotSupportedException, which ProcessSqsRequest turns into an
            // error response.
            var processor = processors.ContainsKey(processorKey) ? processors[processorKey] : null;
            if (processor == null)
                throw new NotSupportedException("Processor : " + requestType + " not found");
            return processor;
        }


        /// <summary>
        /// Initialize Log4Net framework
        /// </summary>
        /// <param name="config">The agent configuration.</param>
        private void InitializeLog4Net(Config config)
        {
            LogUtils.InitializeLog4net(new LogUtils.LogContext("acomba",
                                                               config.PLive.Url,
                                                               config.ConfigPath,
                                                               Assembly.GetExecutingAssembly()));

        }
    }
}
