/*
 * Helpers over the shared SQS client: purging a queue, and adding string pairs as message
 * attributes.
 */
using System.Collections.Generic;
using Amazon.SQS.Model;

namespace Utilities.SQS
{
    public static class SQSUtils
    {
        public static void PurgeQueue(string queueUrl)
        {
            AwsClientManager.get().getAmazonSQS().PurgeQueue(new PurgeQueueRequest { QueueUrl = queueUrl });
        }

        /// <summary>
        /// Adds each pair of extra as a String message attribute.
        /// </summary>
        public static void CopyExtraAttributes(Dictionary<string, MessageAttributeValue> messageAttributes, Dictionary<string, string> extra)
        {
            foreach (var pair in extra)
            {
                // A key already present is overwritten by the pair from extra; a null extra throws
                // before anything is added.
                messageAttributes[pair.Key] = new MessageAttributeValue { DataType = "String", StringValue = pair.Value };
            }
        }
    }
}
