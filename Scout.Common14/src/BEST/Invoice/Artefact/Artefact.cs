/*
 * Artefact versions of the local-file and S3 object descriptions, both setting the type to
 * "artefact" and the shape to Constants.ShapeName. W32Info uploads its file and returns an S3Info
 * for the stored object. S3Info copies the object back to a local file and builds a W32Info from
 * its own ids and hash.
 */
using System;
using Scout.Common14.Aws;
using System.IO;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;

namespace Scout.Common14.BEST.Invoice.Artefact
{
  public class W32Info : Aws.W32Info
  {
    public W32Info(string bucketName, Guid objectContextId
      , Guid objectWorkspaceId, Guid ObjectId, Guid objectGroupId
      , FileInfo file, string fileHash)
      : base("artefact", Constants.ShapeName, bucketName
        , objectContextId, objectWorkspaceId, ObjectId, objectGroupId
        , file, fileHash)
    {
    }

    /// <summary>
    /// Stores the file under AwsObjectKeyBucketless in BucketName with zipping on, then wraps the
    /// upload result in an S3Info that has no metadata collection.
    /// </summary>
    public S3Info Upload(AmazonS3Client client)
    {
      var uploadResult = Aws.AwsHelper.S3_Upload(client, BucketName, AwsObjectKeyBucketless
        , File
        , null, Metas.ToAwsMetas()
        , new Aws.AwsHelperS3UploadConfig() { Zip = true });
      return new S3Info(uploadResult, null);
    }
  }

  public class S3Info : Aws.S3Info
  {
    public S3Info(S3FileInfo file, MetadataCollection metas)
      : base("artefact", Constants.ShapeName, file, metas)
    {
    }

    public S3Info(AmazonS3Client s3Client, string bucket, string objectKey)
      : base("artefact", Constants.ShapeName, s3Client, bucket, objectKey)
    {
    }

    public W32Info Download(AmazonS3Client client, FileInfo file)
    {
      // do not yet decompressed zip.
      return null;
    }

    public W32Info Download(AmazonS3Client client)
    {
      // Uses the directory overload, targeting the temp directory from Win32Helper.
      return Download(client, Win32Helper.GetTempDirectory());
    }

    public W32Info Download(AmazonS3Client client, DirectoryInfo directory)
    {
      // The copy runs before the ids are read, so a null id throws InvalidOperationException from
      // .Value only after the file is already written.
      var file = File.CopyToLocal(Path.Combine(directory.FullName, FileName));
      return new W32Info(BucketName
        , ObjectContextId.Value
        , ObjectWorkspaceId.Value
        , ObjectId.Value
        , ObjectGroupId.Value, file, FileHash);
    }
  }
}
