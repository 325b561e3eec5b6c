/*
 * Local and S3 accessors for tickets, tagged "ticket" with the same shape string as the enclosing
 * Constants.ShapeName, but written out literally. This file has no Upload; S3Info downloads by
 * copying its File to a local path and wrapping it in a W32Info.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using Scout.Common14.MaitreD;
using System;
using System.IO;
using System.Security.Cryptography;
using Scout.Common14.Aws;

namespace Scout.Common14.MaitreD.FIBreadcrumb.Ticket
{
    public class W32Info : Scout.Common14.Aws.W32Info
    {
        public W32Info(String bucketName, Guid objectContextId, Guid objectWorkspaceId, Guid ObjectId, Guid objectGroupId, FileInfo file, String fileHash) : base("ticket", "maitred-fibreadcrumb", bucketName, objectContextId, objectWorkspaceId, ObjectId, objectGroupId, file, fileHash) { }
    }

    public class S3Info : Scout.Common14.Aws.S3Info
    {
        public S3Info(S3FileInfo file, MetadataCollection metas) : base("ticket", "maitred-fibreadcrumb", file, metas) { }
        public S3Info(AmazonS3Client s3Client, String bucket, String objectKey) : base("ticket", "maitred-fibreadcrumb", s3Client, bucket, objectKey) { }

        public W32Info Download(AmazonS3Client client, FileInfo file)
        {
            return default;
        }

        public W32Info Download(AmazonS3Client client)
        {
            return Download(client, Win32Helper.GetTempDirectory());
        }

        public W32Info Download(AmazonS3Client client, DirectoryInfo directory)
        {
            // check local success
            var local = File.CopyToLocal(Path.Combine(directory.FullName, FileName));

            // Reading the nullable ids with .Value throws InvalidOperationException if any is
            // missing.
            return new W32Info(BucketName, ObjectContextId.Value, ObjectWorkspaceId.Value, ObjectId.Value, ObjectGroupId.Value, local, FileHash);
        }
    }
}
