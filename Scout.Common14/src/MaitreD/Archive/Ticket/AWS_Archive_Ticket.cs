/*
 * Typed archive records for tickets, tagged with the kind "ticket" and the shape
 * "maitred-archive". W32Info describes a local ticket file and S3Info a stored one. Download
 * copies the stored file into a local directory and rebuilds it as a W32Info with the same ids,
 * bucket and hash. Both expose ObjectFiscalDate, parsed from the file name.
 */
using System;
using System.IO;
using System.Security.AccessControl;

namespace Scout.Common14.MaitreD.Archive.Ticket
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
            "ticket",
            "maitred-archive",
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
        /// Parse failures are caught and give null, so callers must handle a missing date.
        /// </summary>
        public DateTime? ObjectFiscalDate
        {
            get
            {
                try
                {
                    return Helper.ExtractFiscalDate(this.FileName);
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion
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
                "ticket",
                "maitred-archive",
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
                "ticket",
                "maitred-archive",
                s3Client,
                bucket,
                objectKey)
        {

        }          
        
        #region IFiscalDate

        /// <summary>
        /// Same rule as W32Info: a file name that cannot be parsed yields null.
        /// </summary>
        public DateTime? ObjectFiscalDate
        {
            get
            {
                try
                {
                    return Helper.ExtractFiscalDate(this.FileName);
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion

        public W32Info Download(Amazon.S3.AmazonS3Client client, FileInfo file)
        {

            return null;
        }

        /// <summary>
        /// Uses Win32Helper.GetTempDirectory as the target directory.
        /// </summary>
        public W32Info Download(Amazon.S3.AmazonS3Client client)
        {
            return Download(client, Win32Helper.GetTempDirectory());
        }

        /// <summary>
        /// The copy lands at Path.Combine(directory.FullName, FileName); for example, directory
        /// C:\tmp and FileName t.json give C:\tmp\t.json. Each id is read with .Value, so a null
        /// context, workspace, object or group id throws InvalidOperationException once the copy is
        /// done.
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
}
