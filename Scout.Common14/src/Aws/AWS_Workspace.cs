/*
 * Scopes S3 keys one level below a context. The workspace's helper is a clone of the context's
 * helper with PathOf as its key modifier, so a key k becomes context/{contextId}/workspace/{Id}/k.
 * Disposing a workspace disposes only that helper, not the context.
 */
using System;
using System.Security.Cryptography;

namespace Scout.Common14.Aws
{
    public class AwsWorkspaceLock
    {
        public Guid? Id { get; set; }
    }

    public class AwsWorkspace : IDisposable
    {
        // core

        public Guid Id { get; set; }
        protected AwsContext Context { get; set; }
        public AwsHelper AwsHelper { get; set; }

        public AwsWorkspace(Guid id, AwsContext context)
        {
            Id = id;
            this.Context = context;
            this.AwsHelper = context.AwsHelper.Clone();
            this.AwsHelper.S3KeyModifier = PathOf;
        }

        /// <summary>
        /// Builds the workspace part of the key and lets Context.PathOf add the context prefix.
        /// </summary>
        public string PathOf(string key)
        {
            var path = this.Context.PathOf(
                string.Format(
                    "workspace/{0}/{1}",
                    this.Id,
                    key));

            return path;
        }

        // { } core

        public void Dispose()
        {
            if (this.AwsHelper != null)
            {
                this.AwsHelper.Dispose();
            }
        }
    }
}
