/*
 * Gives an S3 object's identity and file details to the shared Info base. Bucket, ids, file name
 * and hash come from regex groups read over the object's full name. The original file path, times
 * and file hash come from the object's metadata collection. Every parse goes through a Safe helper
 * that turns any exception into null, so a missing key, an unmatched name or a bad Guid gives null
 * instead of failing the property. Objects built from a client, bucket and key carry no metadata
 * collection, so their metadata-backed properties return null.
 */
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Scout.Common14.Aws
{
    public abstract class S3Info :
        Scout.Common14.Aws.Info
    {
        public S3FileInfo File
        {
            get;
            private set;
        }
        public MetadataCollection MetadataCollection
        {
            get;
            private set;
        }
        public S3Info(string objectType, string objectShape, S3FileInfo file, MetadataCollection metas) :
            base(objectType, objectShape)
        {
            this.File = file;
            this.MetadataCollection = metas;
        }

        public S3Info(string objectType, string objectShape, AmazonS3Client s3Client, string bucket, string objectKey) :
            base(objectType, objectShape)
        {
            this.File = new S3FileInfo(s3Client, bucket, objectKey);
            // With no collection, each metadata lookup throws, and SafeMetaString and SafeMetaDate
            // catch that and return null.
            this.MetadataCollection = null;
        }

        private string SafeMetaString(string name)
        {
            try
            {
                return this.MetadataCollection[name];
            }
            catch
            {
                return null;
            }
        }

        private Guid? SafeMetaGuid(string name)
        {
            try
            {
                // A null or malformed string makes the Guid constructor throw, and that also
                // becomes null.
                return new Guid(this.SafeMetaString(name));
            }
            catch
            {
                return null;
            }
        }

        private DateTime? SafeMetaDate(string name)
        {
            try
            {
                // Only round-trip "o" strings parse; RoundtripKind keeps the Utc or Local kind
                // written in the string.
                return DateTime.ParseExact(this.MetadataCollection[name], "o", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.RoundtripKind);
            }
            catch
            {
                return null;
            }
        }

        private string SafeRegexMatchString(int index)
        {
            return SafeRegexMatchString(this.File.FullName, index);
        }

        private static string SafeRegexMatchString(string fullName, int index)
        {
            try
            {
                var regex = new Regex(ObjectKeyRegex);
                // S3FileInfo full names have the form bucket:\key with backslashes. The text
                // before the first :\ is kept and the rest has its backslashes turned into
                // slashes, so bucket:\a\b is matched as bucket:\a/b. A name without :\ gives
                // Substring a negative length and ends in null, as does a name the pattern doesn't
                // match. Only the first match is read.
                return regex.Matches(fullName.Substring(0, fullName.IndexOf(":\\")) + ":\\" + fullName.Substring(fullName.IndexOf(":\\") + 2).Replace('\\', '/'))[0].Groups[index].ToString();
            }
            catch
            {
                return null;
            }
        }

        private Guid? SafeRegexMatchGuid(int index)
        {
            try
            {
                return new Guid(this.SafeRegexMatchString(index));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Lets callers read hash group 7 from a listing entry without building an S3Info.
        /// </summary>
        public static string ObjectHashOf(S3FileInfo s3FileInfo)
        {
            return SafeRegexMatchString(s3FileInfo.FullName, 7);
        }

        public static string ObjectHashOf(S3Object s3Object)
        {
            return SafeRegexMatchString(s3Object.FullName(), 7);
        }

        /// <summary>
        /// Each property below reads a fixed group: 1 bucket, 2 context, 3 workspace, 5 object, 6
        /// file name, 7 hash, 8 group.
        /// </summary>
        public override string BucketName
        {
            get
            {
                return this.SafeRegexMatchString(1);
            }
        }

        public override Guid? ObjectContextId
        {
            get
            {
                return this.SafeRegexMatchGuid(2);
            }
        }

        public override Guid? ObjectWorkspaceId
        {
            get
            {
                return this.SafeRegexMatchGuid(3);
            }
        }

        public override Guid? ObjectId
        {
            get
            {
                return this.SafeRegexMatchGuid(5);
            }
        }

        public override Guid? ObjectGroupId
        {
            get
            {
                return this.SafeRegexMatchGuid(8);
            }
        }

        public override string ObjectHash
        {
            get
            {
                return this.SafeRegexMatchString(7);
            }
        }

        public override string FilePath
        {
            get
            {
                try
                {
                    // This is the directory part of the metadata FileFullName; a path that
                    // GetDirectoryName rejects throws and becomes null.
                    return System.IO.Path.GetDirectoryName(this.FileFullName);
                }
                catch
                {
                    return null;
                }
            }
        }

        public override string FileFullName
        {
            get
            {
                return this.SafeMetaString("FileFullName");
            }
        }

        public override string FileName
        {
            get
            {
                return this.SafeRegexMatchString(6);
            }
        }

        public override DateTime? FileCreationTime
        {
            get
            {
                return this.SafeMetaDate("FileCreationTime");
            }
        }

        public override DateTime? FileLastWriteTime
        {
            get
            {
                return this.SafeMetaDate("FileLastWriteTime");
            }
        }

        public override string FileHash
        {
            get
            {
                return this.SafeMetaString("FileHash");
            }
        }

        public override Dictionary<string, string> Metas
        {
            get
            {
                Dictionary<string, string> metas = new Dictionary<string, string>();

                // Copies every metadata entry into a new dictionary, so adding to the result
                // leaves the collection as it was.
                foreach (var key in this.MetadataCollection.Keys)
                {
                    metas.Add(key, this.MetadataCollection[key]);
                }

                return metas;
            }
        }
    }
}
