/*
 * Publishes sync results to SQS queues as JSON responses, a completion marker and batches of
 * entities, each tagged with a string "status" message attribute. Every send uses the shared SQS
 * client from AwsClientManager. The overload that takes a BaseResponse also posts failed responses
 * to the command server over HTTP. That post reads the settings stored by Initialize on the
 * singleton Instance, so Initialize must run before any response carrying an exception is sent.
 */
using System;
using System.Collections.Generic;
using log4net;
using Amazon.SQS.Model;
using AcombaService.Configuration;
using Utilities;
using Utilities.Http;
using Utilities.SQS;
using Utilities.Responses;
using AcombaService.SDK;

namespace AcombaService.SQS
{
	public class SQSSender
	{
		private static readonly ILog LOG = LogManager.GetLogger(typeof(SQSSender));

		/// <summary>
		/// The constructor is private, so this one instance and the fields that Initialize sets are
		/// shared by all callers.
		/// </summary>
		public static SQSSender Instance { get; } = new SQSSender();

		private PLiveConfig plive;
		private string agentVersion;
		private string acombaVersion;

		private SQSSender() { }

		/// <summary>
		/// Keeps the command-server settings and versions used when errors are posted to it.
		/// </summary>
		public void Initialize(PLiveConfig plive, string agentVersion, string acombaVersion)
		{
			this.plive = plive;
			this.agentVersion = agentVersion;
			this.acombaVersion = acombaVersion;
		}

		/// <summary>
		/// True when the queue carries the tag MarkedForDeletion with value "true".
		/// </summary>
		public static bool IsQueueMarkedForDeletion(string queueUrl)
		{
			var tags = AwsClientManager.get().getAmazonSQS().ListQueueTags(new ListQueueTagsRequest { QueueUrl = queueUrl }).Tags;
			return tags != null && tags.TryGetValue("MarkedForDeletion", out var value) && "true".Equals(value);
		}

		/// <summary>
		/// Sends one message with the given body; SQSUtils copies the extraAttributes into the
		/// request's message attributes before sending.
		/// </summary>
		public void SendResponse(String queueUrl, String responseJson, Dictionary<String, String> extraAttributes)
		{
			var client = AwsClientManager.get().getAmazonSQS();
			var sendMessageRequest = new SendMessageRequest(queueUrl, responseJson);
			SQSUtils.CopyExtraAttributes(sendMessageRequest.MessageAttributes, extraAttributes);
			client.SendMessage(sendMessageRequest);
		}

		/// <summary>
		/// A response with an exception gets status ERROR and is first posted to the command server
		/// under the job status id. Any other response gets READY, and the queue message is the
		/// JSON response either way.
		/// </summary>
		public void SendResponse(String queueUrl, BaseResponse response, long jobStatusId)
		{
			SyncStatus status;
			if (response.Exception != null)
			{
				status = SyncStatus.ERROR;
				SendErrorToProgression(jobStatusId, response);
			}
			else
			{
				status = SyncStatus.READY;
			}

			SendResponse(queueUrl, JSonConverter.ConvertObjectToJSon(response), new Dictionary<String, String> { { "status", status.ToString() } });
		}

		public void SendCompleted(String queueUrl, int total)
		{
			// The body is the literal DONE, and the count goes in the total attribute, so 250
			// entities sends total=250.
			SendResponse(queueUrl, "DONE", new Dictionary<String, String> { { "status", SyncStatus.COMPLETED.ToString() }, { "total", total.ToString() } });
		}

		public void SendEntities(String queueUrl, List<Object> entities)
		{
			// An empty list sends nothing, so no batch call is made with zero entries.
			if (entities.Count == 0)
				return;
			var client = AwsClientManager.get().getAmazonSQS();
			var messages = new List<SendMessageBatchRequestEntry>();
			foreach (var entity in entities)
			{
				var jsonString = JSonConverter.ConvertObjectToJSonMinimized(entity);
				LOG.Debug(String.Format("Adding message : ${0}", jsonString));
				// Each entry gets a fresh GUID as its id, which keeps ids unique within the batch
				// so that failed entries can be matched back.
				var message = new SendMessageBatchRequestEntry(Guid.NewGuid().ToString(), jsonString);
				var messageAttribute = new MessageAttributeValue();
				messageAttribute.DataType = "String";
				messageAttribute.StringValue = SyncStatus.READY.ToString();
				message.MessageAttributes.Add("status", messageAttribute);
				messages.Add(message);
			}
			try
			{
				// SQS accepts at most ten entries per batch call; any AmazonSQSException here
				// resends every entity one at a time, so a partly delivered batch can produce
				// duplicates. Entries refused without an exception are resent one at a time.
				var result = client.SendMessageBatch(queueUrl, messages);
				foreach (var failed in result.Failed)
					SendEntity(queueUrl, entities[messages.FindIndex(m => m.Id == failed.Id)]);
			}
			catch (Amazon.SQS.AmazonSQSException e)
			{
				LOG.Warn(String.Format("{0} : Retrying with individual send", e.ToString()));
				foreach (var entity in entities)
				{
					SendEntity(queueUrl, entity);
				}
			}
		}

		public void SendEntity(String queueUrl, Object entity)
		{
			var jsonString = JSonConverter.ConvertObjectToJSonMinimized(entity);
			SendResponse(queueUrl, jsonString, new Dictionary<String, String> { { "status", SyncStatus.READY.ToString() } });
		}

		private void SendErrorToProgression(long jobStatusId, BaseResponse baseResponse)
		{
			String jsonBaseResponse = JSonConverter.ConvertObjectToJSon(baseResponse);
			// Posts to /JobStatus/{jobStatusId}, for example /JobStatus/42, with the configuration
			// and versions kept by Initialize.
			HttpUtils.SendToProgression(plive, "POST", String.Concat("/JobStatus/", jobStatusId), acombaVersion, agentVersion, jsonBaseResponse);
		}

	}
}
