/*
 * Binds the generic local-file and S3 object wrappers to the "ticket" kind and the check shape
 * name. The S3 wrapper can copy its object into a given directory, or into a temporary one, and
 * return a local wrapper with the same bucket, ids and hash.
 */
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using Scout.Common14.Aws;
using System;
using System.IO;
using System.Security.AccessControl;

namespace Scout.Common14.Micros.Check.Ticket
{
    public class W32Info : Scout.Common14.Aws.W32Info
    {
        public W32Info(string bucketName, Guid objectContextId, Guid objectWorkspaceId, Guid ObjectId, Guid objectGroupId, FileInfo file, string fileHash)
            : base("ticket", Constants.ShapeName, bucketName, objectContextId, objectWorkspaceId, ObjectId, objectGroupId, file, fileHash)
        { }
    }
    public class S3Info : Scout.Common14.Aws.S3Info
    {
        public S3Info(S3FileInfo file, MetadataCollection metas) : base("ticket", Constants.ShapeName, file, metas) { }
        public S3Info(AmazonS3Client s3Client, string bucket, string objectKey) : base("ticket", Constants.ShapeName, s3Client, bucket, objectKey) { }
        public W32Info Download(AmazonS3Client client, FileInfo file)
        {
            return null;
        }
        public W32Info Download(AmazonS3Client client)
        {
            return Download(client, Win32Helper.GetTempDirectory(null));
        }
        public W32Info Download(AmazonS3Client client, DirectoryInfo directory)
        {
            // All four object ids must have values, because .Value throws if any is null; the
            // local file is named FileName inside the directory.
            var file = File.CopyToLocal(Path.Combine(directory.FullName, FileName));
            return new W32Info(BucketName, ObjectContextId.Value, ObjectWorkspaceId.Value, ObjectId.Value, ObjectGroupId.Value, file, FileHash);
        }
    }
}
