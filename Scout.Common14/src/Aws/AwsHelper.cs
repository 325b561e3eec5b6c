/*
 * Wraps S3, DynamoDB and SQS calls on the clients inherited from AwsClientsHolder, plus option
 * classes whose unset flags pick defaults. Instance S3 methods pass the key through S3KeyModifier
 * and use Bucket, then hand off to static overloads that take an explicit client and bucket.
 * Uploads go through a local temp file that is zipped unless turned off, and downloads detect zip
 * content and extract it, so an object stored with the default upload comes back as the original
 * data. Listing walks every page under the "context/" prefix, and the SQS helpers receive, delete
 * or release one message at a time.
 */
using Amazon.DynamoDBv2.DocumentModel;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.SQS.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Permissions;

namespace Scout.Common14.Aws
{
    public class AwsHelper : AwsClientsHolder, IDisposable
    {
        /// <summary>
        /// S3
        /// </summary>
        public string Bucket { get; set; }

        /// <summary>
        /// Key modifier.
        /// </summary>
        public Func<string, string> S3KeyModifier { get; set; }

        /// <summary>
        /// Refresh clients.
        /// </summary>
        public AwsHelper Clone()
        {
            // Builds a second helper from the same AwsConfig, bucket and delegates; the delegates
            // are shared by reference, so the copy uses the same user-agent and key logic.
            return new AwsHelper(AwsConfig, Bucket, S3UserAgentProvider, S3KeyModifier);
        }

        /// <summary>
        /// Constructor with params.
        /// </summary>
        public AwsHelper(string accessKey, string secretKey, string region, string s3Bucket, Func<string> s3UserAgentProvider, Func<string, string> s3KeyModifier) : base(accessKey, secretKey, region)
        {
            Bucket = s3Bucket;
            S3UserAgentProvider = s3UserAgentProvider;
            // The upload, download and exists instance methods call S3KeyModifier without a null
            // check, so it must be set before any of them runs.
            S3KeyModifier = s3KeyModifier;
        }

        /// <summary>
        /// Constructor with config.
        /// </summary>
        public AwsHelper(AwsConfig awsConfig, string s3Bucket, Func<string> s3UserAgentProvider, Func<string, string> s3KeyModifier) : base(awsConfig)
        {
            Bucket = s3Bucket;
            S3UserAgentProvider = s3UserAgentProvider;
            S3KeyModifier = s3KeyModifier;
        }

        #region S3

        /// <summary>
        /// Uploade an object in S3.
        /// </summary>
        public S3FileInfo S3_Upload(string key, object data, List<Tag> tags = null, MetadataCollection meta = null, AwsHelperS3UploadConfig config = null)
        {
            // Produces indented JSON; ReferenceLoopHandling.Ignore skips a property that points
            // back to an object already being serialized instead of throwing.
            var text = JsonConvert.SerializeObject(data, Formatting.Indented, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });

            return S3_Upload(key, text, tags, meta, config);
        }

        /// <summary>
        /// Uploade an object in S3.
        /// </summary>
        public S3FileInfo S3_Upload(string key, string data, List<Tag> tags = null, MetadataCollection meta = null, AwsHelperS3UploadConfig config = null)
        {
            // The text goes through a temp file named after the key's last path segment, because
            // the upload path below works only on files.
            var temp = Win32Helper.GetTempFile(Path.GetFileName(key));
            File.WriteAllText(temp.FullName, data);
            var result = S3_Upload(key, temp, tags, meta, config);
            temp.Delete();
            return result;
        }

        /// <summary>
        /// Uploade a file in S3.
        /// </summary>
        public S3FileInfo S3_Upload(string key, FileInfo data, List<Tag> tags = null, MetadataCollection meta = null, AwsHelperS3UploadConfig config = null)
        {
            // The key modifier is applied here, once; the static overloads below use the key
            // exactly as given.
            return S3_Upload(S3Client, Bucket, S3KeyModifier(key), data, tags, meta, config);
        }

        /// <summary>
        /// Uploade an object in S3.
        /// </summary>
        private S3FileInfo S3_Upload(string key, FileInfo data, List<Tag> tags = null, MetadataCollection meta = null)
        {
            return S3_Upload(S3Client, Bucket, S3KeyModifier(key), data, tags, meta);
        }

        /// <summary>
        /// Uploade a file in S3.
        /// </summary>
        public static S3FileInfo S3_Upload(AmazonS3Client client, string bucket, string key, FileInfo data, List<Tag> tags = null, MetadataCollection meta = null, AwsHelperS3UploadConfig config = null)
        {
            // A missing source file uploads nothing and yields null, so callers must check the
            // result.
            if (data.Exists)
            {
                var file2Send = data;
                FileInfo compressed = null;
                // Zipping is on when no config is passed or Zip is unset; a file already detected
                // as zip is sent as it is. The key is not changed either way, so the object's name
                // need not reveal that its content is zipped.
                if (config == null || config.Zip.GetValueOrDefault(true))
                {
                    // Zip.
                    if (!data.IsZip())
                    {
                        // Zip
                        compressed = Win32Helper.GetTempFile();
                        ZipHelper.Compress(data, compressed);
                        file2Send = compressed;
                    }
                }

                // Upload.
                var s3Object = S3_Upload(client, bucket, key, file2Send, tags, meta);

                // Delete zipped file.
                if (compressed != null)
                {
                    // Cleanup targets the directory holding the compressed temp file rather than
                    // the file alone, and runs only when a compressed copy was made.
                    compressed.Directory.DeleteSafeSync();
                }

                // Delete original.
                if (config != null)
                {
                    // The source file is deleted only when a config is passed with DeleteAfter set
                    // to true, and only after the upload has returned.
                    if (config.DeleteAfter.GetValueOrDefault(false))
                    {
                        data.Delete();
                    }
                }

                return s3Object;
            }

            return null;
        }

        /// <summary>
        /// Uploade a file in S3.
        /// </summary>
        public static S3FileInfo S3_Upload(AmazonS3Client client, string bucket, string key, FileInfo data, List<Tag> tags = null, MetadataCollection meta = null)
        {
            if (data.Exists)
            {
                var request = new TransferUtilityUploadRequest()
                {
                    BucketName = bucket,
                    Key = key,
                    FilePath = data.FullName,
                };

                // Set tags.
                if (tags != null)
                {
                    request.TagSet = tags;
                }

                // Set metas.
                if (meta != null)
                {
                    // Each metadata entry is copied key by key into the request's own metadata
                    // collection.
                    foreach (var item in meta.Keys)
                    {
                        request.Metadata.Add(item, meta[item]);
                    }
                }

                // The TransferUtility is built from the access key, secret and region taken from
                // the given client, so it uploads with that client's credentials and region. It is
                // disposed right after this single upload.
                var awsConfig = client.ExtractAwsConfig();
                using (var transfer = new TransferUtility(awsConfig.AccessKey, awsConfig.SecretKey, Amazon.RegionEndpoint.GetBySystemName(awsConfig.Region)))
                {
                    transfer.Upload(request);
                }

                return new S3FileInfo(client, bucket, request.Key);
            }

            return null;
        }

        /// <summary>
        /// Download an object from S3.
        /// </summary>
        public T S3_Download<T>(string key, AwsHelperS3Download2ObjectConfig config = null) where T : class, new()
        {
            // Without a config, Facultative defaults to true, so a missing object yields null
            // rather than an error.
            if (config == null)
            {
                config = new AwsHelperS3Download2ObjectConfig();
            }

            var request = new GetObjectRequest()
            {
                Key = S3KeyModifier(key),
                BucketName = Bucket,
            };

            T obj = null;
            try
            {
                GetObjectResponse response = null;
                AmazonServiceException s3Exception = null;
                try
                {
                    // The service error is captured instead of thrown so that its status code can
                    // be examined below.
                    response = S3Client.GetObject(request);
                }
                catch (AmazonServiceException e)
                {
                    s3Exception = e;
                }
                if (s3Exception != null)
                {
                    // Only 404 counts as absence. Other status codes are rethrown, and like the
                    // not-found error when Facultative is false, they surface wrapped by the outer
                    // catch as "Unable to download from S3." with the original as inner exception.
                    if (s3Exception.StatusCode == HttpStatusCode.NotFound)
                    {
                        if (config.Facultative.GetValueOrDefault(true))
                        {
                            obj = null;
                        }
                        else
                        {
                            // The message names the key as passed in, before S3KeyModifier was
                            // applied.
                            throw new Exception("Unable to download " + key);
                        }
                    }
                    else
                    {
                        throw s3Exception;
                    }
                }
                else
                {
                    var temp = Win32Helper.GetTempFile(Path.GetFileName(key));
                    response.WriteResponseStreamToFile(temp.FullName);

                    // Zip content, which S3_Upload produces by default, is extracted, the
                    // downloaded archive's directory is removed, and the first file found in the
                    // extraction directory is parsed as the JSON.
                    if (temp.IsZip())
                    {
                        // Extract and prepare file.
                        var unzipped = Win32Helper.GetTempDirectory();
                        ZipHelper.Uncompress(temp, unzipped);
                        temp.Directory.DeleteSafeSync();
                        temp = unzipped.GetFiles().First();
                    }

                    obj = JsonConvert.DeserializeObject<T>(File.ReadAllText(temp.FullName));
                    // Deletes the directory holding whichever file was parsed, which is the
                    // extraction directory in the zip case.
                    temp.Directory.DeleteSafeSync();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to download from S3.", ex);
            }

            return obj;
        }

        /// <summary>
        /// Download an object from S3.
        /// </summary>
        /// <param name="key">S3 File to download.</param>
        /// <param name="directory">Directory in whcih file will be downloaded.</param>
        /// <param name="config">Configuration file.</param>
        public void S3_Download(string key, DirectoryInfo directory, AwsHelperS3Download2FileConfig config = null)
        {
            // The key modifier is applied here; the static overload uses the key as given.
            S3_Download(S3Client, Bucket, S3KeyModifier(key), directory, config);
        }

        /// <summary>
        /// Download an object from S3.
        /// </summary>
        /// <param name="client">Client.</param>
        /// <param name="bucket">Bucket.</param>
        /// <param name="key">S3 File to download.</param>
        /// <param name="directory">Directory in whcih file will be downloaded.</param>
        /// <param name="config">Configuration file.</param>
        public static void S3_Download(AmazonS3Client client, string bucket, string key, DirectoryInfo directory, AwsHelperS3Download2FileConfig config = null)
        {
            var request = new GetObjectRequest()
            {
                Key = key,
                BucketName = bucket,
            };

            if (config == null)
            {
                config = new AwsHelperS3Download2FileConfig();
            }

            try
            {
                // Download.
                var temp = Win32Helper.GetTempFile();
                DirectoryInfo unzip = null;
                using (var response = client.GetObject(request))
                {
                    // The whole body is written to a fresh temp file, overwriting rather than
                    // appending, and the response is disposed before any extraction.
                    response.WriteResponseStreamToFile(temp.FullName, append: false);
                }

                // Unzip defaults to true; password-protected archives are not extracted and are
                // delivered as the downloaded file. Setting temp to null after extraction is what
                // selects the branch below that moves the extracted files.
                if (config.Unzip.GetValueOrDefault(true) && temp.IsZip() && !temp.IsPasswordProtected())
                {
                    // Extract and prepare file.
                    unzip = Win32Helper.GetTempDirectory();
                    ZipHelper.Uncompress(temp, unzip);
                    temp.Directory.DeleteSafeSync();
                    temp = null;
                }

                FileInfo finalFile = null;
                if (temp != null)
                {
                    // finalFile keeps the temp path from before MoveTo, which repoints temp at its
                    // new location; the saved path is what lets the original temp directory be
                    // deleted afterwards.
                    finalFile = new FileInfo(temp.FullName);

                    if (config.FileNameOverride.IsRelevant())
                    {
                        // FileNameOverride applies only to a download that was not extracted;
                        // extracted files keep their own names.
                        temp.MoveTo(Path.Combine(directory.FullName, config.FileNameOverride));
                    }
                    else
                    {
                        temp.MoveTo(Path.Combine(directory.FullName, Path.GetFileName(key)));
                    }

                    finalFile.Directory.DeleteSafeSync();
                }
                else if (unzip != null)
                {
                    // Move unzip files to directory.
                    foreach (var file in unzip.GetFiles().ToList())
                    {
                        // Only the top-level files of the extraction directory are moved, each
                        // under its own name; FileInfo.MoveTo throws if the target directory
                        // already holds a file with that name.
                        file.MoveTo(Path.Combine(directory.FullName, file.Name));
                    }

                    unzip.DeleteSafeSync();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks whether a file exists in S3.
        /// </summary>
        public bool S3_Exists(string key)
        {
            // A metadata request checks for the object without downloading its body.
            var request = new GetObjectMetadataRequest()
            {
                Key = S3KeyModifier(key),
                BucketName = Bucket,
            };

            try
            {
                S3Client.GetObjectMetadata(request);
                return true;
            }
            catch (AmazonS3Exception exception)
            {
                // S3 answers 403 instead of 404 for a missing key when the caller may not list the
                // bucket, so both count as absent; any other S3 error is rethrown.
                if (exception.StatusCode == HttpStatusCode.NotFound)
                {
                    return false;
                }
                else if (exception.StatusCode == HttpStatusCode.Forbidden)
                {
                    return false;
                }

                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads a file from S3.
        /// </summary>
        public JToken S3_ReadJson(S3FileInfo s3File)
        {
            // The S3FileInfo is used exactly as given, with no key modifier and no zip detection,
            // so an object that S3_Upload stored zipped must be read through S3_Download instead.
            var temp = Win32Helper.GetTempFile();
            s3File.CopyToLocal(temp.FullName);

            var text = File.ReadAllText(temp.FullName);
            temp.Delete();
            // JToken.Parse throws on text that is not valid JSON; the temp file has already been
            // removed by then.
            return JToken.Parse(text);
        }

        /// <summary>
        /// Reads a file from S3.
        /// </summary>
        public string S3_ReadText(S3FileInfo s3File)
        {
            // Same local round trip as S3_ReadJson, returning the raw text unparsed.
            var temp = Win32Helper.GetTempFile();
            s3File.CopyToLocal(temp.FullName);

            var text = File.ReadAllText(temp.FullName);
            temp.Delete();
            return text;
        }

        /// <summary>
        /// Uploads a file to S3.
        /// </summary>
        public S3FileInfo S3_UploadJson(S3FileInfo s3File, JToken json)
        {
            var temp = Win32Helper.GetTempFile();
            // Written as indented JSON and uploaded through S3FileInfo without zipping, so
            // S3_ReadJson can read it back directly.
            File.WriteAllText(temp.FullName, JsonConvert.SerializeObject(json, Formatting.Indented));

            s3File.CopyFromLocal(temp.FullName);
            temp.Delete();

            return s3File;
        }

        /// <summary>
        /// List files from S3.
        /// </summary>
        public List<S3FileInfo> S3_List(string directory, string ending)
        {
            return S3_List(directory, new List<string>() { ending });
        }

        /// <summary>
        /// List files from S3.
        /// </summary>
        public List<S3FileInfo> S3_List(string directory, List<string> endings)
        {
            // The prefix is plain string concatenation, so a directory without a trailing slash
            // also matches keys that merely start with the same text. A key is kept when it ends
            // with any of the endings, so an empty endings list returns nothing.
            var response = new List<S3FileInfo>();

            try
            {
                // We need to explore the context directory for endings.
                var request = new ListObjectsV2Request()
                {
                    BucketName = Bucket,
                    Prefix = "context/" + directory,
                };

                // Pages are fetched until IsTruncated is false, each request resuming from the
                // previous page's NextContinuationToken, so every matching key under the prefix is
                // returned.
                ListObjectsV2Response awsResults = null;
                do
                {
                    // Get list.
                    awsResults = S3Client.ListObjectsV2(request);

                    // Filter results.
                    foreach (var s3Obj in awsResults.S3Objects)
                    {
                        // Check ending.
                        if (endings.Any(x => s3Obj.Key.EndsWith(x)))
                        {
                            // Add to list.
                            response.Add(new S3FileInfo(S3Client, Bucket, s3Obj.Key));
                        }
                    }

                    // Set next.
                    request.ContinuationToken = awsResults.NextContinuationToken;
                } while (awsResults.IsTruncated);
            }
            catch (Exception)
            {
                throw;
            }

            return response;
        }

        /// <summary>
        /// List files from S3.
        /// </summary>
        public List<S3FileInfo> S3_List(string directory)
        {
            // Collects every object under the prefix across all pages before wrapping each one as
            // an S3FileInfo handle.
            var response = new List<S3Object>();

            try
            {
                // We need to explore the context directory.
                var request = new ListObjectsV2Request()
                {
                    BucketName = Bucket,
                    Prefix = "context/" + directory,
                };

                ListObjectsV2Response awsResults = null;
                do
                {
                    // Get list.
                    awsResults = S3Client.ListObjectsV2(request);

                    // Filter results.
                    response.AddRange(awsResults.S3Objects);

                    // Set next.
                    request.ContinuationToken = awsResults.NextContinuationToken;
                } while (awsResults.IsTruncated);
            }
            catch (Exception)
            {
                throw;
            }

            return response.Select(x => new S3FileInfo(S3Client, Bucket, x.Key)).ToList();
        }

        /// <summary>
        /// List files from S3.
        /// </summary>
        public List<S3Object> S3_ListObj(string directory, string ending)
        {
            return S3_ListObj(directory, new List<string>() { ending });
        }

        /// <summary>
        /// List files from S3.
        /// </summary>
        public List<S3Object> S3_ListObj(string directory, List<string> endings)
        {
            // Same paging and suffix filter as the S3FileInfo listing, but returns the raw
            // S3Object entries, which carry listing data such as size and last-modified time
            // without another request.
            var response = new List<S3Object>();

            try
            {
                // We need to explore the context directory for endings.
                var request = new ListObjectsV2Request()
                {
                    BucketName = Bucket,
                    Prefix = "context/" + directory,
                };

                ListObjectsV2Response awsResults = null;
                do
                {
                    // Get list.
                    awsResults = S3Client.ListObjectsV2(request);

                    // Filter results.
                    foreach (var s3Obj in awsResults.S3Objects)
                    {
                        // Check ending.
                        if (endings.Any(x => s3Obj.Key.EndsWith(x)))
                        {
                            // Add to list.
                            response.Add(s3Obj);
                        }
                    }

                    // Set next.
                    request.ContinuationToken = awsResults.NextContinuationToken;
                } while (awsResults.IsTruncated);
            }
            catch (Exception)
            {
                throw;
            }

            return response;
        }

        #endregion S3

        #region DynamoDB

        /// <summary>
        /// Load an item from DynamoDB.
        /// </summary>
        public T DynamoDB_GetItem<T>(string table, Guid id) where T : class, new()
        {
            // Table.LoadTable fetches the table description on every call before the read.
            var dbTable = Table.LoadTable(DynamoDBClient, table);
            // The table's hash key must be a string holding the Guid in its default hyphenated
            // form; ConsistentRead requests a strongly consistent read.
            var awsDoc = dbTable.GetItem(new Primitive(id.ToString()), new GetItemOperationConfig()
            {
                ConsistentRead = true
            });

            if (awsDoc != null)
            {
                // The item document is converted to JSON and deserialized into T; an item that is
                // not found yields null.
                return JsonConvert.DeserializeObject<T>(awsDoc.ToJson());
            }

            return null;
        }

        #endregion DynamoDB

        #region SQS

        /// <summary>
        /// Receive one message on the specified queue.
        /// </summary>
        public static bool SQS_ReceiveMessage<T>(AwsSQSClient client, string queue, ref Message sqsMessage, ref T message) where T : class, new()
        {
            // Both outputs are reset first, so a false return leaves them null.
            sqsMessage = null;
            message = null;

            // Requests at most one message, waiting up to one second for one to arrive.
            var request = new ReceiveMessageRequest()
            {
                MaxNumberOfMessages = 1,
                QueueUrl = queue,
                WaitTimeSeconds = 1,
            };

            var response = client.ReceiveMessage(request);
            if (response.Messages.Count == 1)
            {
                try
                {
                    // sqsMessage is written through the ref before parsing, so when the body fails
                    // to deserialize the caller still holds the message and its receipt handle.
                    sqsMessage = response.Messages[0];
                    message = JsonConvert.DeserializeObject<T>(sqsMessage.Body);
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to parse message.", ex);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Delete message from SQS.
        /// </summary>
        public static void SQS_DeleteMessage(AwsSQSClient client, string queue, string receiptHandle)
        {
            // The message is removed by its receipt handle from the receive call, for example
            // AmazonLetter.Receipt; any status other than 200 throws.
            var request = new DeleteMessageRequest()
            {
                QueueUrl = queue,
                ReceiptHandle = receiptHandle,
            };

            var response = client.DeleteMessage(request);
            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Message deletion not 200.");
            }
        }

        /// <summary>
        /// Nack message.
        /// </summary>
        public static void SQS_ExpireMessage(AwsSQSClient client, string queue, string receiptHandle)
        {
            // A visibility timeout of zero makes the message receivable again at once, so another
            // receiver can take it without waiting for its original timeout.
            var request = new ChangeMessageVisibilityRequest()
            {
                QueueUrl = queue,
                ReceiptHandle = receiptHandle,
                VisibilityTimeout = 0,
            };

            var response = client.ChangeMessageVisibility(request);
            if (response.HttpStatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Message changevisibility not 200.");
            }
        }
        #endregion SQS

        #region Initialize

        /// <summary>
        /// Asserts read permission on this registry key under code access security before the
        /// method opens it.
        /// </summary>
        [RegistryPermission(SecurityAction.Assert, Read = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\.NETFramework")]
        public static void InitializeFallbackSettings()
        {
            try
            {
                using (var registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework"))
                {
                    // Access and IO errors while reading the value are traced and swallowed;
                    // security and disposal errors around opening the key are handled the same way
                    // by the outer catches.
                    try
                    {
                        if (registryKey.GetValueKind("LegacyWPADSupport") == RegistryValueKind.DWord)
                        {
                            int legacyWPADEnabled = (int)registryKey.GetValue("LegacyWPADSupport");
                        }
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        ex.Trace();
                    }
                    catch (IOException ex)
                    {
                        ex.Trace();
                    }
                }
            }
            catch (System.Security.SecurityException ex)
            {
                ex.Trace();
            }
            catch (ObjectDisposedException ex)
            {
                ex.Trace();
            }
        }
        #endregion Initialize
    }

    public class AwsHelperS3UploadConfig
    {
        /// <summary>
        /// Unset or true compresses the file unless it is already a zip; only an explicit false
        /// sends it as it is.
        /// </summary>
        public Nullable<bool> Zip { get; set; }
        /// <summary>
        /// The source file is deleted after the upload only when this is true; unset keeps it.
        /// </summary>
        public Nullable<bool> DeleteAfter { get; set; }
    }

    public class AwsHelperS3Download2ObjectConfig
    {
        /// <summary>
        /// Unset or true turns a 404 into a null result; false turns it into an exception.
        /// </summary>
        public Nullable<bool> Facultative { get; set; }
    }

    public class AwsHelperS3Download2FileConfig
    {
        public DirectoryInfo DirectoryDestination { get; set; }
        /// <summary>
        /// Target file name for a download that was not extracted; ignored when an archive is
        /// unpacked.
        /// </summary>
        public string FileNameOverride { get; set; }
        /// <summary>
        /// Unset or true extracts a zip that is not password-protected into the target directory.
        /// </summary>
        public Nullable<bool> Unzip { get; set; }
    }
}
