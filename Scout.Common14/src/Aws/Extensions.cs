/*
 * Extension helpers for the AWS SDK. They turn string dictionaries into S3 metadata and tag lists,
 * and rebuild an AwsConfig from an existing client. They also list every object under a prefix as
 * S3FileInfo entries, and format an object's bucket and key as one name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.SQS;
using Amazon.SQS.Model;
using System.Net;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Scout.Common14.Aws
{
    public static class Extensions
    {
        // core : Dictionary to Aws MetadataCollection and Tags

        public static MetadataCollection ToAwsMetas(
            this Dictionary<string, string> dict)
        {
            MetadataCollection metas = new MetadataCollection();

            foreach (var entry in dict)
            {
                metas.Add("x-amz-meta-" + entry.Key, entry.Value);
            }

            return metas;
        }

        /// <summary>
        /// Keys and values are copied as they are, one Tag per entry, in the dictionary's
        /// enumeration order.
        /// </summary>
        public static List<Tag> ToAwsTags(
            this Dictionary<string, string> dict)
        {
            List<Tag> tags = new List<Tag>();

            foreach (var entry in dict)
            {
                tags.Add(new Tag
                {
                    Key = entry.Key,
                    Value = entry.Value
                });
            }

            return tags;
        }
        /// <summary>
        /// Reads the non-public Credentials property by reflection and takes a snapshot of its keys
        /// with GetCredentials. The region is the endpoint's system name when a RegionEndpoint is
        /// set; otherwise it is derived from ServiceURL.
        /// </summary>
        public static AwsConfig ExtractAwsConfig(this AmazonServiceClient self)
        {
            var credentials = typeof(AmazonServiceClient)
                .GetProperty("Credentials", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(self, null) as AWSCredentials;
            var frozenKeys = credentials.GetCredentials();

            return new AwsConfig
            {
                AccessKey = frozenKeys.AccessKey,
                SecretKey = frozenKeys.SecretKey,
                Region = self.Config.RegionEndpoint?.SystemName ?? Amazon.Util.AWSSDKUtils.DetermineRegion(self.Config.ServiceURL)
            };
        }

        /// <summary>
        /// Writes TLS diagnostics to the console and forces TLS 1.2 on every call before listing.
        /// Errors while listing are printed and rethrown, so a failure mid-way returns no partial
        /// list.
        /// </summary>
        public static IEnumerable<S3FileInfo> List(
           this AmazonS3Client client,
           string bucket,
           string directory = null)
        {
            var fsEntries = new List<S3Object>();

            Console.WriteLine(JsonConvert.SerializeObject(
                new JArray(
                    TLSHelper.TestNet(),
                    TLSHelper.NegociateTLS_howmyssl(),
                    
                    TLSHelper.SetTLS(SecurityProtocolType.Tls12),
                    TLSHelper.TestNet(),
                    TLSHelper.NegociateTLS_howmyssl()
                ),
                Formatting.Indented
            ));

            try
            {
                var request = new ListObjectsV2Request
                {
                    BucketName = bucket
                };

                if (directory != null)
                {
                    request.Prefix = directory;
                }

                ListObjectsV2Response response = null;
                // Lists page by page: each response's NextContinuationToken goes into the next
                // request until IsTruncated is false. This way a bucket with more keys than one
                // page holds is fully collected.
                do
                {
                    response = client.ListObjectsV2(request);
                    fsEntries.AddRange(response.S3Objects);
                    request.ContinuationToken = response.NextContinuationToken;
                }
                while (response.IsTruncated);
            }catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }

            // The projection is deferred, so each enumeration of the result creates new S3FileInfo
            // objects for the collected keys.
            return fsEntries.Select(x => new S3FileInfo(client, bucket, x.Key));
        }

        /// <summary>
        /// Example: bucket "b" and key "x/y.json" give b:\x/y.json.
        /// </summary>
        public static string FullName(this S3Object obj)
        {
            return obj.BucketName + ":\\" + obj.Key;
        }
    }
}
