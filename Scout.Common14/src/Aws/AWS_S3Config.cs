/*
 * AwsS3Client builds an S3 client from an AwsConfig's keys and region system name, and
 * ValueContainer wraps a struct value in a settable reference object.
 */
using Amazon.S3;

namespace Scout.Common14.Aws
{
    public class AwsS3Client : AmazonS3Client
    {
        public AwsS3Client(AwsConfig config) : base(
            config.AccessKey,
            config.SecretKey,
            Amazon.RegionEndpoint.GetBySystemName(
                config.Region
            )
        ) { }
    }

    public class ValueContainer<T>
        where T : struct
    {
        public T Value { get; set; }
    }
}
