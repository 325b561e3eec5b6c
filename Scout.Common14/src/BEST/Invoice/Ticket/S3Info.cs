/*
 * Represents an S3 ticket object of the BEST invoice shape and copies it to local disk as a
 * W32Info.
 */
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using Scout.Common14;
using Scout.Common14.Aws;
using System.IO;
using System.Security.AccessControl;

namespace Scout.Common14.BEST.Invoice.Ticket
{
    public class S3Info :
        Scout.Common14.Aws.S3Info
    {
        public S3Info(S3FileInfo file, MetadataCollection metas) :
            base("ticket", Constants.ShapeName, file, metas)
        {
        }

        public S3Info(AmazonS3Client s3Client, string bucket, string objectKey) :
            base("ticket", Constants.ShapeName, s3Client, bucket, objectKey)
        {
        }

        public W32Info Download(AmazonS3Client client, FileInfo file)
        {
            return null;
        }

        public W32Info Download(AmazonS3Client client)
        {
            // Downloads into the location returned by Win32Helper.GetTempDirectory.
            return Download(client, Win32Helper.GetTempDirectory());
        }

        public W32Info Download(AmazonS3Client client, DirectoryInfo directory)
        {
            // The local name is the file name group from the key.
            var file = this.File.CopyToLocal(Path.Combine(directory.FullName, this.FileName));

            // Each parsed id is unwrapped with .Value, which throws if the key didn't yield that
            // Guid.
            return new W32Info(BucketName, ObjectContextId.Value, ObjectWorkspaceId.Value, ObjectId.Value, ObjectGroupId.Value, file, FileHash);
        }
    }
}
