/*
 * Local and S3 accessors for sales unit artefacts, tagged "artefact" with shape "salesunits".
 * W32Info uploads its file zipped along with its metadata. S3Info downloads and unzips into a
 * directory, then returns a new W32Info pointing at directory plus FileName. Both read a fiscal
 * date from the leading yyyyMMdd of the file name, or give null.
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

namespace Scout.Common14.MaitreD.SalesUnits.Artefact
{
    public class W32Info : Scout.Common14.Aws.W32Info, IFiscalDate
	{
        /// <summary>
        /// Should be used in upload scenario
        /// </summary>
        public W32Info(String bucketName, Guid objectContextId, Guid objectWorkspaceId, Guid ObjectId, Guid objectGroupId, FileInfo file, String fileHash) : base("artefact", "salesunits", bucketName, objectContextId, objectWorkspaceId, ObjectId, objectGroupId, file, fileHash) { }

        public DateTime? ObjectFiscalDate
        {
            get
            {
                try
                {
                    // Failures of any kind, such as a name like units_20240131, are turned into
                    // null.
                    return Helper.ExtractFiscalDate(FileName);
                }
                catch
                {
                    // do nothing
                }

                return null;
            }
        }

        /// <summary>
        /// Upload object to S3
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        public S3Info Upload(AmazonS3Client client)
        {
            // Zipped on upload; downloads below unzip it.
            var metaS3Info = AwsHelper.S3_Upload(client, BucketName, AwsObjectKeyBucketless, File, null, meta: Metas.ToAwsMetas(), config: new AwsHelperS3UploadConfig { Zip = true });
            // The new S3Info gets null metadata rather than the metas that were sent.
            return new S3Info(metaS3Info, null);
        }
	}

	public class S3Info : Scout.Common14.Aws.S3Info, IFiscalDate
	{
        public S3Info(S3FileInfo file, MetadataCollection metas) : base("artefact", "salesunits", file, metas) { }
		public S3Info(AmazonS3Client s3Client, String bucket, String objectKey) : base("artefact", "salesunits", s3Client, bucket, objectKey) { }

		public DateTime? ObjectFiscalDate
		{
			get
			{
				try
				{
					// Parsed without a prefix, unlike the invoice set S3Info, so the name must
					// begin with the date.
					return Helper.ExtractFiscalDate(FileName);
                }
				catch { 
                    // do nothing
                }

				return null;
			}
		}

		public W32Info Download(AmazonS3Client client, FileInfo file)
		{
			return null;
		}

		public W32Info Download(AmazonS3Client client)
		{
			// Defaults the target to Win32Helper.GetTempDirectory().
			return Download(client, Win32Helper.GetTempDirectory());
		}

		public W32Info Download(AmazonS3Client client, DirectoryInfo directory)
		{
			// The stored zip is unpacked to the original file, named FileName.
			AwsHelper.S3_Download(client, BucketName, AwsObjectKeyBucketless, directory, new AwsHelperS3Download2FileConfig { Unzip = true });

			// check local success
			var local = new FileInfo(Path.Combine(directory.FullName, FileName));

			// Every id goes through .Value, so a missing one throws InvalidOperationException.
			// FileHash is copied from the stored object rather than recomputed.
			return new W32Info(BucketName, ObjectContextId.Value, ObjectWorkspaceId.Value, ObjectId.Value, ObjectGroupId.Value, local, FileHash);
		}
	}

    public class Message
    {
        /// <summary>
        /// Plain carrier of where an object sits: bucket, context id, key and shape.
        /// </summary>
        public String BucketName { get; set; }
        public Guid ContextId { get; set; }
        public String ObjectKey { get; set; }
        public String Shape { get; set; }
    }
}
