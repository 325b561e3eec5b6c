/*
 * Scopes S3 storage to one context. AwsContext builds an AwsHelper with PathOf as its key
 * modifier, so keys fall under "context/{Id}/", and it sends the context Id as the S3 user agent.
 * On top of that it keeps a lock and an authorization flag as two small JSON files. Lock claims
 * lock.json for a caller id by writing the file only when none is read, then reading it back.
 * Authorized reports false once unauthorize.json can be read. Disposing the context disposes its
 * helper.
 */
using System;
using System.Collections.Generic;
using Amazon.S3.IO;
using Scout.Common14;

namespace Scout.Common14.Aws
{
    public class AwsContextLock
    {
        public Guid? Id { get; set; }
    }

    /// <summary>
    /// Has no members; only whether unauthorize.json downloads into it matters.
    /// </summary>
    public class AwsContextUnauthorize
    {

    }

    public class AwsContext : IDisposable
    {
        // core

        public Guid Id { get; set; }
        public AwsHelper AwsHelper { get; set; }
        WorkerAwsConfig AwsConfig { get; set; }

        /// <summary>
        /// PathOf and the UserAgent getter are handed to the helper as delegates, so they read Id
        /// when the helper calls them, not when the constructor runs.
        /// </summary>
        public AwsContext(Guid id, WorkerAwsConfig config)
        {
            Id = id;
            this.AwsHelper = new AwsHelper(
                 accessKey: config.AccessKey,
                 secretKey: config.SecretKey,
                 region: config.Region,
                 s3Bucket: config.Bucket,
                 s3UserAgentProvider: () => UserAgent,
                 s3KeyModifier: PathOf);
            this.AwsConfig = config;
        }

        /// <summary>
        /// Example: key lock.json gives context/{Id}/lock.json, with Id in the default Guid format.
        /// </summary>
        public string PathOf(string key)
        {
            var path = string.Format(
                "context/{0}/{1}",
                this.Id,
                key);

            return path;
        }

        // } core

        // { lock

        private string UserAgent { get { return Id.ToString(); } }
        const string LockFileName = "lock.json";
        const string UnauthorizeFileName = "unauthorize.json";

        /// <summary>
        /// Returns true at once if the stored lock already names id. If no lock is read, it writes
        /// one naming id and reads it back, so the result reflects whichever id the stored file
        /// names after the write. A file naming another id is left untouched and the call returns
        /// false.
        /// </summary>
        public bool Lock(Guid id)
        {
            var localLock = default(AwsContextLock);

            // Does Lock works
            {
                localLock = AwsHelper.S3_Download<AwsContextLock>(LockFileName);

                if (localLock != null && localLock.Id == id)
                {
                    return true;
                }
            }

            // Does Lock exists
            if (localLock == null)
            {
                AwsHelper.S3_Upload(LockFileName, new AwsContextLock
                {
                    Id = id
                });
            }

            localLock = AwsHelper.S3_Download<AwsContextLock>(LockFileName);

            // Does Lock works
            {
                if (localLock != null && localLock.Id == id)
                {
                    return true;
                }
            }

            return false;
        }

        public bool Authorized()
        {
            var unauthorized = AwsHelper.S3_Download<AwsContextUnauthorize>(UnauthorizeFileName);

            // A null download result means no flag file was read, which counts as authorized.
            if (unauthorized == null)
            {
                return true;
            }

            return false;
        }

        // } lock

        // { utilities

        public IEnumerable<S3FileInfo> List(string path, string extension)
        {
            // S3_List puts "context/" before the directory itself, so this lists
            // "context/{Id}/path", the folder PathOf names.
            return AwsHelper.S3_List(Id.ToString() + "/" + path, extension);
        }

        public Newtonsoft.Json.Linq.JToken ReadJson(S3FileInfo s3File)
        {
            return AwsHelper.S3_ReadJson(s3File);
        }

        // ~ utilities
        public void UnqueueProxy()
        {
            AwsHelper.S3_Download<AwsContextLock>(LockFileName);
        }
        public void Dispose()
        {
            if(this.AwsHelper != null)
            {
                this.AwsHelper.Dispose();
            }
        }
    }
}
