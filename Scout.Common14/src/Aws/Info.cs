/*
 * Describes a stored object and derives its S3 key, name and metadata from abstract facts that
 * subclasses supply. Info formats the key from bucket, context, workspace, type, id, file name,
 * hash, group and shape, and the static regex captures these pieces back in the same order; each
 * formatting property returns null if a getter throws. W32Info takes those facts from a local
 * FileInfo and constructor values, computes ObjectHash from the file's full name, UTC timestamps
 * and FileHash, and builds Metas from every set value plus AdditionnalMetas. Because the hash is
 * part of the name, a changed timestamp or a call to UpdateFileHash changes the key.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Scout.Common14.Aws
{
    public abstract class Info : IInfo
    {
        /// <summary>
        /// The ten groups capture bucket, context id, workspace id, type, object id, file name,
        /// hash, group id, shape and type again, in the order AwsObjectKey writes them; the
        /// backslash after the colon is matched literally as \\.
        /// </summary>
        public static string ObjectKeyRegex { get { return @"(.*):\\context/(.*)/workspace/(.*)/(.*)/(.*)/(.*)\.(.*)\.(.*)\.(.*)\.(.*)"; } }

        public Info(string objectType, string objectShape)
        {
            _ObjectType = objectType;
            _ObjectShape = objectShape;
        }

        public abstract string BucketName { get; }

        /// <summary>
        /// Must be Guid.Empty if not existing.
        /// </summary>
        public abstract Guid? ObjectGroupId { get; }

        /// <summary>
        /// Must be Guid.Empty if not existing.
        /// </summary>
        public abstract Guid? ObjectContextId { get; }

        /// <summary>
        /// Must be Guid.Empty if not existing.
        /// </summary>
        public abstract Guid? ObjectWorkspaceId { get; }

        /// <summary>
        /// Must be Guid.Empty if not existing.
        /// </summary>
        public abstract Guid? ObjectId { get; }
        public abstract string ObjectHash { get; }

        private string _ObjectType;
        private string _ObjectShape;

        public abstract string FilePath { get; }
        public abstract string FileFullName { get; }
        public abstract string FileName { get; }
        public abstract DateTime? FileCreationTime { get; }
        public abstract DateTime? FileLastWriteTime { get; }
        public abstract string FileHash { get; }
        public abstract Dictionary<string, string> Metas { get; }

        public string ObjectType { get { return _ObjectType; } }
        public string ObjectShape { get { return _ObjectShape; } }

        /// <summary>
        /// Can be null.
        /// </summary>
        public string ObjectFullName
        {
            get
            {
                try
                {
                    // Layout is type/id/name.hash.group.shape.type, and a null Guid? or string
                    // formats as an empty segment; for example, no group id gives
                    // "name.hash..shape.type".
                    return string.Format("{0}/{1}/{2}.{3}.{4}.{5}.{6}",
                        ObjectType,
                        ObjectId,
                        FileName,
                        ObjectHash,
                        ObjectGroupId,
                        ObjectShape,
                        ObjectType);
                }
                catch
                {
                    // A null result means a subclass getter threw, so callers of the key
                    // properties must handle null.
                    return null;
                }
            }
        }

        /// <summary>
        /// Can be null.
        /// </summary>
        public string ObjectName
        {
            get
            {
                try
                {
                    // The same dotted tail as ObjectFullName, without the type and id directories
                    // in front.
                    return string.Format("{0}.{1}.{2}.{3}.{4}",
                        FileName,
                        ObjectHash,
                        ObjectGroupId,
                        ObjectShape,
                        ObjectType);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Can be null.
        /// Full aws S3 key.
        /// Contains bucket name.
        /// </summary>
        public string AwsObjectKey
        {
            get
            {
                try
                {
                    // Bucket name, a colon and a backslash come before the context path, which is
                    // the form ObjectKeyRegex parses; AwsObjectKeyBucketless gives the part after
                    // the backslash.
                    return string.Format(@"{0}:\context/{1}/workspace/{2}/{3}",
                        BucketName,
                        ObjectContextId,
                        ObjectWorkspaceId,
                        ObjectFullName);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Can be null.
        /// Aws S3 key without bucket name.
        /// </summary>
        public string AwsObjectKeyBucketless
        {
            get
            {
                try
                {
                    // The key relative to the bucket, which is identical to AwsObjectKey after its
                    // backslash.
                    return string.Format(@"context/{0}/workspace/{1}/{2}",
                        ObjectContextId,
                        ObjectWorkspaceId,
                        ObjectFullName);
                }
                catch
                {
                    return null;
                }
            }
        }
    }

    public abstract class W32Info : Info
    {
        public FileInfo File { get; private set; }
        /// <summary>
        /// Extra entries appended to Metas after the built-in ones; starts empty.
        /// </summary>
        public Dictionary<string, string> AdditionnalMetas { get; set; } = new Dictionary<string, string>();

        public W32Info(
            string objectType,
            string objectShape,
            string bucketName,
            Guid? objectContextId,
            Guid? objectWorkspaceId,
            Guid ObjectId,
            Guid? objectGroupId,
            FileInfo file,
            string fileHash) : base(objectType, objectShape)
        {
            // Name, path and timestamps come from this FileInfo; a null file makes all of them
            // null.
            File = file;
            _BucketName = bucketName;
            _ObjectContextId = objectContextId;
            _ObjectWorkspaceId = objectWorkspaceId;
            _ObjectId = ObjectId;
            _ObjectGroupId = objectGroupId;
            _FileHash = fileHash;
        }

        private string _BucketName;
        private Guid? _ObjectContextId;
        private Guid? _ObjectWorkspaceId;
        private Guid? _ObjectId;
        private Guid? _ObjectGroupId;
        private string _FileHash;

        public void UpdateFileHash(string fileHash)
        {
            // A new hash changes ObjectHash, and through it every name and key built from it.
            _FileHash = fileHash;
        }

        public override string BucketName { get { return _BucketName; } }
        public override Guid? ObjectContextId { get { return _ObjectContextId; } }
        public override Guid? ObjectWorkspaceId { get { return _ObjectWorkspaceId; } }
        public override Guid? ObjectId { get { return _ObjectId; } }
        public override Guid? ObjectGroupId { get { return _ObjectGroupId; } }

        public override string ObjectHash
        {
            get
            {
                // Compute.
                try
                {
                    // Only present values go in, under fixed names, with timestamps in round-trip
                    // "o" format, so the same file state always gives the same inputs.
                    Dictionary<string, string> d = new Dictionary<string, string>();

                    // Add values.
                    if (FileFullName.IsRelevant())
                    {
                        d.Add("FileFullName", FileFullName);
                    }

                    if (FileCreationTime != null)
                    {
                        d.Add("FileCreationTime", FileCreationTime.Value.ToString("o"));
                    }

                    if (FileLastWriteTime != null)
                    {
                        d.Add("FileLastWriteTime", FileLastWriteTime.Value.ToString("o"));
                    }

                    if (FileHash.IsRelevant())
                    {
                        d.Add("FileHash", FileHash);
                    }

                    return Win32Helper.ComputeHash(d);
                }
                catch
                {
                    // Any failure while gathering or hashing yields null, which then shows up as
                    // an empty hash segment in the formatted names and keys.
                    return null;
                }
            }
        }

        public override string FilePath { get { return File == null ? null : Path.GetDirectoryName(File.FullName); } }
        public override string FileFullName { get { return File == null ? null : File.FullName; } }
        public override string FileName { get { return File == null ? null : File.Name; } }
        /// <summary>
        /// Times are taken in UTC, so ObjectHash does not depend on the machine's time zone.
        /// </summary>
        public override DateTime? FileCreationTime { get { return File == null ? null : (DateTime?)File.CreationTimeUtc; } }
        public override DateTime? FileLastWriteTime { get { return File == null ? null : (DateTime?)File.LastWriteTimeUtc; } }
        public override string FileHash { get { return _FileHash; } }

        public override Dictionary<string, string> Metas
        {
            get
            {
                // Each value is added only when set, strings only when IsRelevant passes, GUIDs in
                // hyphenated form and times in round-trip format; ObjectType and BucketName are
                // not included.
                var result = new Dictionary<string, string>();

                if (ObjectContextId != null)
                {
                    result.Add("ObjectContextId", ObjectContextId.Value.ToString());
                }

                if (ObjectWorkspaceId != null)
                {
                    result.Add("ObjectWorkspaceId", ObjectWorkspaceId.Value.ToString());
                }

                if (ObjectId != null)
                {
                    result.Add("ObjectId", ObjectId.Value.ToString());
                }

                if (ObjectGroupId != null)
                {
                    result.Add("ObjectGroupId", ObjectGroupId.Value.ToString());
                }

                if (ObjectShape.IsRelevant())
                {
                    result.Add("ObjectShape", ObjectShape);
                }

                if (FilePath.IsRelevant())
                {
                    result.Add("FilePath", FilePath);
                }

                if (FileFullName.IsRelevant())
                {
                    result.Add("FileFullName", FileFullName);
                }

                if (FileName.IsRelevant())
                {
                    result.Add("FileName", FileName);
                }

                if (FileCreationTime != null)
                {
                    result.Add("FileCreationTime", FileCreationTime.Value.ToString("o"));
                }

                if (FileLastWriteTime != null)
                {
                    result.Add("FileLastWriteTime", FileLastWriteTime.Value.ToString("o"));
                }

                if (FileHash.IsRelevant())
                {
                    result.Add("FileHash", FileHash);
                }

                // Entries are added with Dictionary.Add, so an AdditionnalMetas key that reuses a
                // name added above, such as FileHash, throws ArgumentException.
                foreach (var item in AdditionnalMetas)
                {
                    result.Add(item.Key, item.Value);
                }

                return result;
            }
        }
    }
}
