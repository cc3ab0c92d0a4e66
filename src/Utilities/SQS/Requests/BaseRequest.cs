/*
 * Fields common to queued requests: reply queue, job status id, debug flag, language and retry
 * count.
 */
namespace Utilities.SQS.Requests
{
    public class BaseRequest
    {
        public string ResponseQueueUrl { get; set; }

        public long JobStatusId { get; set; }

        public bool Debug { get; set; }

        public string Lang { get; set; }

        public int RetryCount { get; set; }
    }
}
