/*
 * Typed archive records for artefacts, tagged with the kind "artefact" and Constants.ShapeName.
 * W32Info describes a local file that Upload sends to S3 with its metadata. S3Info describes a
 * stored object that Download copies into a local directory and turns back into a W32Info. Both
 * report a fiscal date parsed from the file name, or null when it cannot be parsed. Message
 * carries a bucket, group id, key and shape.
 */
using System;
using Scout.Common14.Aws;
using System.IO;

namespace Scout.Common14.MaitreD.Archive.Artefact
{
    public class W32Info : 
        Scout.Common14.Aws.W32Info, 
        IFiscalDate
    {
        public W32Info(
            string bucketName, 
            Guid objectContextId,
            Guid objectWorkspaceId,
            Guid ObjectId, 
            Guid objectGroupId, 
            FileInfo file,
            string fileHash) : base(
                "artefact",
                Constants.ShapeName,
                bucketName, 
                objectContextId, 
                objectWorkspaceId, 
                ObjectId, 
                objectGroupId, 
                file, 
                fileHash)
        {
        }
        #region IFiscalDate

        /// <summary>
        /// Any exception from Helper.ExtractFiscalDate is caught, so a file name without a readable
        /// date yields null instead of failing the caller.
        /// </summary>
        public DateTime? ObjectFiscalDate
        {
            get
            {
                try
                {
                    return Helper.ExtractFiscalDate(FileName);
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion


        /// <summary>
        /// Uploads File to BucketName under AwsObjectKeyBucketless, with Metas converted by
        /// ToAwsMetas. The returned S3Info is built with null metadata.
        /// </summary>
        public S3Info Upload(Amazon.S3.AmazonS3Client client)
        {
            var s3File = Scout.Common14.Aws.AwsHelper.S3_Upload(
                client,
                this.BucketName,
                AwsObjectKeyBucketless,
                this.File,
                null,
                this.Metas.ToAwsMetas()
            );

            var s3Info = new S3Info(s3File, null);

            return s3Info;
        }
    }

    public class S3Info : 
        Scout.Common14.Aws.S3Info, 
        IFiscalDate
    {
        public S3Info(
            Amazon.S3.IO.S3FileInfo file,
            Amazon.S3.Model.MetadataCollection metas
        ) : 
            base(
                "artefact",
                Constants.ShapeName,
                file, 
                metas)
        {

        }

        public S3Info(
            Amazon.S3.AmazonS3Client s3Client,
            string bucket,
            string objectKey
        ) : 
            base(
                "artefact",
                Constants.ShapeName,
                s3Client, 
                bucket, 
                objectKey)
        {

        }

        #region IFiscalDate

        public DateTime? ObjectFiscalDate
        {
            get
            {
                try
                {
                    return Helper.ExtractFiscalDate(this.FileName);
                }catch
                {
                    return null;
                }
            }
        }

        #endregion

        public W32Info Download(Amazon.S3.AmazonS3Client client,  FileInfo file)
        {

            return null;
        }

        /// <summary>
        /// Copies into the directory returned by Win32Helper.GetTempDirectory.
        /// </summary>
        public W32Info Download(Amazon.S3.AmazonS3Client client)
        {
            return Download(client, Win32Helper.GetTempDirectory());
        }

        /// <summary>
        /// The local file is placed at directory/FileName. Each object id is read with .Value, so
        /// an S3Info whose context, workspace, object or group id is null throws
        /// InvalidOperationException here, after the copy.
        /// </summary>
        public W32Info Download(Amazon.S3.AmazonS3Client client, DirectoryInfo directory)
        {
            var file = this.File.CopyToLocal(Path.Combine(directory.FullName, this.FileName));

            return new W32Info(
                this.BucketName,
                this.ObjectContextId.Value,
                this.ObjectWorkspaceId.Value,
                this.ObjectId.Value,
                this.ObjectGroupId.Value,
                file, 
                FileHash);
        }
    }

    public class Message
    {
        public string BucketName { get; set; }
        public Guid GroupId { get; set; }
        public string ObjectKey { get; set; }
        public string Shape { get; set; }
    }
}
