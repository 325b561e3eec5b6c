/*
 * Binds the generic local-file and S3 object wrappers to the "artefact" kind and the check shape
 * name, and adds transfer steps. The local wrapper uploads itself zipped. The S3 wrapper copies
 * its object into a local directory, which defaults to a temporary one.
 */
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using Scout.Common14.Aws;
using System;
using System.IO;
using System.Security.AccessControl;

namespace Scout.Common14.Micros.Check.Artefact
{
    public class W32Info : Scout.Common14.Aws.W32Info
    {
        public W32Info(string bucketName, Guid objectContextId, Guid objectWorkspaceId, Guid ObjectId, Guid objectGroupId, FileInfo file, string fileHash)
            : base("artefact", Constants.ShapeName, bucketName, objectContextId, objectWorkspaceId, ObjectId, objectGroupId, file, fileHash)
        { }
        public S3Info Upload(AmazonS3Client client)
        {
            // Uploads under the object's bucketless key with its metadata, zipped, and wraps the
            // returned S3 file with no metadata.
            return new S3Info(AwsHelper.S3_Upload(client, this.BucketName, this.AwsObjectKeyBucketless, this.File, null, this.Metas.ToAwsMetas(), new AwsHelperS3UploadConfig { Zip = true }), null);
        }
    }
    public class S3Info : Scout.Common14.Aws.S3Info
    {
        public S3Info(S3FileInfo file, MetadataCollection metas) : base("artefact", Constants.ShapeName, file, metas) { }
        public S3Info(AmazonS3Client s3Client, string bucket, string objectKey) : base("artefact", Constants.ShapeName, s3Client, bucket, objectKey) { }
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
            // Copies to FileName inside the directory; each of the four object ids must have a
            // value, since .Value throws on a null one.
            var file = File.CopyToLocal(Path.Combine(directory.FullName, FileName));
            return new W32Info(BucketName, ObjectContextId.Value, ObjectWorkspaceId.Value, ObjectId.Value, ObjectGroupId.Value, file, FileHash);
        }
    }
}
