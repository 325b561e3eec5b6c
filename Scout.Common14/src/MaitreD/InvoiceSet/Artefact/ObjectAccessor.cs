/*
 * Local and S3 accessors for invoice set artefacts, tagged "artefact" with shape
 * "maitred-invoiceset". W32Info uploads its file as is, without zipping. S3Info downloads into a
 * directory without a download config and returns a new W32Info for the local file. Both expose a
 * fiscal date parsed from the file name, or null when it cannot be parsed.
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

namespace Scout.Common14.MaitreD.InvoiceSet.Artefact
{
    public class W32Info : Scout.Common14.Aws.W32Info, IFiscalDate
	{
        /// <summary>
        /// Should be used in upload scenario
        /// </summary>
        public W32Info(String bucketName, Guid objectContextId, Guid objectWorkspaceId, Guid ObjectId, Guid objectGroupId, FileInfo file, String fileHash) : base("artefact", "maitred-invoiceset", bucketName, objectContextId, objectWorkspaceId, ObjectId, objectGroupId, file, fileHash) { }

        public DateTime? ObjectFiscalDate
        {
            get
            {
                try
                {
                    // Parses with no prefix, so the name must start with yyyyMMdd. Any failure
                    // gives null instead of throwing.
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
            var metaS3Info = AwsHelper.S3_Upload(client, BucketName, AwsObjectKeyBucketless, File, null, meta: Metas.ToAwsMetas());
            return new S3Info(metaS3Info, null);
        }
	}

	public class S3Info : Scout.Common14.Aws.S3Info, IFiscalDate
	{
        public S3Info(S3FileInfo file, MetadataCollection metas) : base("artefact", "maitred-invoiceset", file, metas) { }
		public S3Info(AmazonS3Client s3Client, String bucket, String objectKey) : base("artefact", "maitred-invoiceset", s3Client, bucket, objectKey) { }

		public DateTime? ObjectFiscalDate
		{
			get
			{
				try
				{
					// Here a leading "invoice_" is stripped first: "invoice_20240131.xml" yields
					// 31 January 2024, while the W32Info getter would give null for that name.
					return Helper.ExtractFiscalDate(FileName, "invoice_");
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
			return Download(client, Win32Helper.GetTempDirectory());
		}

		public W32Info Download(AmazonS3Client client, DirectoryInfo directory)
		{
			AwsHelper.S3_Download(client, BucketName, AwsObjectKeyBucketless, directory);

			// check local success
			var local = new FileInfo(Path.Combine(directory.FullName, FileName));

			// The returned FileInfo points at directory plus FileName. The ids are read with
			// .Value, and the hash is the stored one, not recomputed.
			return new W32Info(BucketName, ObjectContextId.Value, ObjectWorkspaceId.Value, ObjectId.Value, ObjectGroupId.Value, local, FileHash);
		}
	}

    public class Message
    {
        public String BucketName { get; set; }
        public Guid ContextId { get; set; }
        public String ObjectKey { get; set; }
        public String Shape { get; set; }
    }
}
