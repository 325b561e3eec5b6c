/*
 * Moves artefact files to and from S3. W32Info is the local side and uploads its file zipped along
 * with its metadata. S3Info is the stored side: it downloads into a directory and returns a new
 * W32Info for the result. Both pass "artefact" and the enclosing namespace's shape name to their
 * base classes, and Message carries a bucket, group id, object key and shape.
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

namespace Scout.Common14.MaitreD.FIBreadcrumb.Artefact
{
    public class W32Info : Scout.Common14.Aws.W32Info
    {
        public W32Info(String bucketName, Guid objectContextId, Guid objectWorkspaceId, Guid ObjectId, Guid objectGroupId, FileInfo file, String fileHash) : base("artefact", Constants.ShapeName, bucketName, objectContextId, objectWorkspaceId, ObjectId, objectGroupId, file, fileHash) { }

        public S3Info Upload(AmazonS3Client client)
        {
            // AwsObjectKeyBucketless is the key within BucketName. The result is wrapped with null
            // metadata rather than the metas just sent.
            var metaS3Info = AwsHelper.S3_Upload(client, BucketName, AwsObjectKeyBucketless, File, null, meta: Metas.ToAwsMetas(), config: new AwsHelperS3UploadConfig { Zip = true });
            return new S3Info(metaS3Info, null);
        }
    }

    public class S3Info : Scout.Common14.Aws.S3Info
	{
        public S3Info(S3FileInfo file, MetadataCollection metas) : base("artefact", Constants.ShapeName, file, metas) { }
		public S3Info(AmazonS3Client s3Client, String bucket, String objectKey) : base("artefact", Constants.ShapeName, s3Client, bucket, objectKey) { }

		public W32Info Download(AmazonS3Client client, FileInfo file)
		{
			return null;
		}

		public W32Info Download(AmazonS3Client client)
		{
			return Download(client, Win32Helper.GetTempDirectory());
		}

		/// <summary>
		/// Downloads into directory, unzipping what Upload zipped, so the file is FileName.
		/// </summary>
		public W32Info Download(AmazonS3Client client, DirectoryInfo directory)
		{
            AwsHelper.S3_Download(client, BucketName, AwsObjectKeyBucketless, directory);

            // check local success
            var local = new FileInfo(Path.Combine(directory.FullName, FileName));

			// The ids are nullable on the S3 side, and .Value throws InvalidOperationException if
			// any is missing. FileHash comes from the stored object, not from the local file.
			return new W32Info(BucketName, ObjectContextId.Value, ObjectWorkspaceId.Value, ObjectId.Value, ObjectGroupId.Value, local, FileHash);
		}
	}

    public class Message
    {
        public String BucketName { get; set; }
        public Guid GroupId { get; set; }
        public String ObjectKey { get; set; }
        public String Shape { get; set; }
    }
}
