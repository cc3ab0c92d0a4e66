/*
 * A single shared instance reads an object's text or deletes an object through the process-wide S3
 * client. Each call parses its URI into a bucket and a key. A URI without a bucket uses the bucket
 * given to Initialize.
 */
using System.IO;
using Utilities.SQS;

namespace Utilities
{
    /// <summary>
    /// Reads and deletes objects named by s3://bucket/key URIs.
    /// </summary>
    public class S3Utils
    {
        public static readonly S3Utils Instance = new S3Utils();

        private string defaultBucket;

        private S3Utils()
        {
        }

        public void Initialize(string bucket)
        {
            // Call this before any URI without a bucket is used; until then such URIs resolve to a
            // null bucket.
            defaultBucket = bucket;
        }

        public string ReadFromS3(string uri)
        {
            string bucket, key;
            ParseUri(uri, out bucket, out key);
            using (var response = AwsClientManager.get().getAmazonS3().GetObject(bucket, key))
            using (var reader = new StreamReader(response.ResponseStream))
            {
                // The whole object is read into one string, decoded by StreamReader's default
                // UTF-8 handling.
                return reader.ReadToEnd();
            }
        }

        public void DeleteInS3(string uri)
        {
            string bucket, key;
            ParseUri(uri, out bucket, out key);
            AwsClientManager.get().getAmazonS3().DeleteObject(bucket, key);
        }

        /// <summary>
        /// "s3://bucket/key"; "s3:///key" or "s3://key" use the initialized bucket.
        /// </summary>
        private void ParseUri(string uri, out string bucket, out string key)
        {
            string path = uri.Substring("s3://".Length);
            int slash = path.IndexOf('/');
            if (slash < 0)
            {
                bucket = defaultBucket;
                key = path;
            }
            else
            {
                bucket = slash == 0 ? defaultBucket : path.Substring(0, slash);
                key = path.Substring(slash + 1);
            }
        }
    }
}
