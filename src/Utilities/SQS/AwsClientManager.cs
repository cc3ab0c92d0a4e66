using Amazon.Runtime;
using Amazon.S3;
using Amazon.SQS;

namespace Utilities.SQS
{
    /// <summary>
    /// One SQS and one S3 client for the process, configured by the AWS SDK's default chain
    /// (AWS_ENDPOINT_URL, AWS_REGION, AWS_ACCESS_KEY_ID, AWS_SECRET_ACCESS_KEY, profiles...).
    /// </summary>
    public class AwsClientManager
    {
        private static readonly AwsClientManager instance = new AwsClientManager();

        private readonly object sync = new object();
        private IAmazonSQS sqs;
        private IAmazonS3 s3;

        private AwsClientManager()
        {
        }

        public static AwsClientManager get()
        {
            return instance;
        }

        public IAmazonSQS getAmazonSQS()
        {
            lock (sync)
            {
                if (sqs == null)
                {
                    sqs = new AmazonSQSClient(Signed(new AmazonSQSConfig()));
                }
                return sqs;
            }
        }

        public IAmazonS3 getAmazonS3()
        {
            lock (sync)
            {
                if (s3 == null)
                {
                    // Path-style addressing, so that a local endpoint works.
                    s3 = new AmazonS3Client(Signed(new AmazonS3Config { ForcePathStyle = true }));
                }
                return s3;
            }
        }

        /// <summary>
        /// With AWS_ENDPOINT_URL set, the SDK leaves the region out and signs for us-east-1; sign
        /// for the region of the default chain (AWS_REGION, profile) instead.
        /// </summary>
        private static T Signed<T>(T config) where T : ClientConfig
        {
            var region = FallbackRegionFactory.GetRegionEndpoint();
            if (region != null)
            {
                config.AuthenticationRegion = region.SystemName;
            }
            return config;
        }
    }
}
