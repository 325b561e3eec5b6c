/*
 * Wraps an S3 object of kind "artefact" with shape Constants.ShapeName, passing those two labels
 * to the shared S3Info base along with either an existing S3 file handle and metadata, or a
 * client, bucket and key. Downloading copies the object into a local directory, the temp directory
 * by default, and returns the matching local W32Info with the same bucket, ids and hash.
 */
using System.IO.Compression;
using System.IO;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.SQS;
using Amazon.SQS.Model;
using Amazon.SQS.Util;
using Newtonsoft.Json;
using Scout.Common14.Aws;
using Amazon.S3.IO;

namespace Scout.Common14.POSitouch.Check.Artefact
{
    public class S3Info : Scout.Common14.Aws.S3Info
    {
        public S3Info(S3FileInfo file, MetadataCollection metas) : base("artefact", Constants.ShapeName, file, metas)
        {
        }

        public S3Info(AmazonS3Client s3Client, string bucket, string objectKey) : base("artefact", Constants.ShapeName, s3Client, bucket, objectKey)
        {
        }

        public W32Info Download(AmazonS3Client client, FileInfo file)
        {
            return null;
        }

        public W32Info Download(AmazonS3Client client)
        {
            // Defaults the destination to the directory that Win32Helper.GetTempDirectory returns.
            return Download(client, Win32Helper.GetTempDirectory());
        }

        public W32Info Download(AmazonS3Client client, DirectoryInfo directory)
        {
            // The copy is written to the directory joined with the base FileName, and CopyToLocal
            // returns the FileInfo of that local file.
            var x = File.CopyToLocal(Path.Combine(directory.FullName, FileName));
            // The ids are read through .Value, so each must already be set on this instance; the
            // hash is passed through unchanged so the local copy can be matched to its source.
            return new W32Info(BucketName, ObjectContextId.Value, ObjectWorkspaceId.Value, ObjectId.Value, ObjectGroupId.Value, x, FileHash);
        }
    }
}
