/*
 * Local-file counterpart of the artefact S3Info, tagged "artefact" with Constants.ShapeName and
 * built from a bucket, four ids, a file and its hash. Upload sends the file to that bucket under
 * the base's bucketless object key with zipping switched on, converting the metadata to AWS form,
 * and wraps the uploaded object as an S3Info.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using Amazon.SQS;
using Amazon.SQS.Model;
using Amazon.SQS.Util;
using Scout.Common14.Aws;

namespace Scout.Common14.POSitouch.Check.Artefact
{
    public class W32Info : Scout.Common14.Aws.W32Info
    {
        public W32Info(string bucketName, Guid objectContextId, Guid objectWorkspaceId, Guid ObjectId, Guid objectGroupId, FileInfo file, string fileHash) : base("artefact", Constants.ShapeName, bucketName, objectContextId, objectWorkspaceId, ObjectId, objectGroupId, file, fileHash)
        {
        }

        public S3Info Upload(AmazonS3Client client)
        {
            var x = AwsHelper.S3_Upload(client, BucketName, AwsObjectKeyBucketless, File, null, Metas.ToAwsMetas(), new AwsHelperS3UploadConfig()
            {
                Zip = true
            });
            // The returned S3Info gets the uploaded file handle but no metadata collection.
            return new S3Info(x, null);
        }
    }
}
