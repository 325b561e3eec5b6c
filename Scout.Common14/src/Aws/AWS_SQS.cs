/*
 * Builds AWS service clients from one set of keys and a region. AwsClientsHolder creates each
 * DynamoDB, S3, transfer and SQS client on first access, caches it and records it for Dispose. Its
 * S3 client is built from S3Config, which can carry a user agent override. AwsFIFOClient reads one
 * queued message at a time as an AmazonLetter and then either deletes it or makes it visible
 * again.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Amazon.SQS;
using Amazon.SQS.Model;

namespace Scout.Common14.Aws
{
    // dont use AWSConfig already existing for other purpose

    /// Using this class to force client generation ///

    public class AwsSQSClient : AmazonSQSClient
    {
        /// <summary>
        /// The region string is resolved with RegionEndpoint.GetBySystemName, so it must be a
        /// system name such as "eu-west-1".
        /// </summary>
        public AwsSQSClient(AwsConfig config) : base(
            config.AccessKey,
            config.SecretKey,
            Amazon.RegionEndpoint.GetBySystemName(
                config.Region
            )
        ) { }
    }
    public class AwsQueueHelper
    {
    }

    public class AwsClientsHolder : IDisposable
    {
        public AwsConfig AwsConfig { get; set; }

        /// <summary>
        /// Read only once, when S3Config is first built; setting it after that has no effect on the
        /// cached config or on the S3 client.
        /// </summary>
        public Func<string> S3UserAgentProvider { get; set; }

        /// <summary>
        /// Holds only the clients created so far, in creation order; Dispose walks this list.
        /// </summary>
        List<IDisposable> Clients { get; set; } = new List<IDisposable>();

        public AwsClientsHolder(AwsConfig config)
        {
            this.AwsConfig = config;
        }

        public AwsClientsHolder(string accessKey, string secretKey, string region)
        {
            this.AwsConfig = new AwsConfig
            {
                AccessKey = accessKey,
                SecretKey = secretKey,
                Region = region
            };
        }

        Amazon.DynamoDBv2.AmazonDynamoDBClient _DynamoDBClient;
        public Amazon.DynamoDBv2.AmazonDynamoDBClient DynamoDBClient
        {
            get
            {
                if (_DynamoDBClient == null)
                {
                    _DynamoDBClient = new Amazon.DynamoDBv2.AmazonDynamoDBClient(
                           awsAccessKeyId: this.AwsConfig.AccessKey,
                           awsSecretAccessKey: this.AwsConfig.SecretKey,
                           region: Amazon.RegionEndpoint.GetBySystemName(this.AwsConfig.Region)
                       );

                    // The client is added to Clients only when it is created, so each cached
                    // client appears in the list once.
                    this.Clients.Add(_DynamoDBClient);
                }

                return _DynamoDBClient;
            }
        }

        Amazon.S3.AmazonS3Config _S3Config;
        public Amazon.S3.AmazonS3Config S3Config
        {
            get
            {
                if (_S3Config == null)
                {
                    // Without a provider, a plain AmazonS3Config is used. With one, Patch sets the
                    // process-wide user agent from the provider's current value before the
                    // overriding config is built. That config keeps the provider and asks it again
                    // on each UserAgent read.
                    if (this.S3UserAgentProvider == null)
                    {
                        this._S3Config = new Amazon.S3.AmazonS3Config
                        {
                            RegionEndpoint = Amazon.RegionEndpoint.GetBySystemName(this.AwsConfig.Region)
                        };
                    }
                    else
                    {
                        S3ConfigWithUserAgentOverride.Patch(S3UserAgentProvider());

                        this._S3Config = new S3ConfigWithUserAgentOverride
                        {
                            GetUserAgentOverride = S3UserAgentProvider,
                            RegionEndpoint = Amazon.RegionEndpoint.GetBySystemName(this.AwsConfig.Region)
                        };
                    }
                }

                return _S3Config;
            }
        }

        Amazon.S3.AmazonS3Client _S3Client;
        public Amazon.S3.AmazonS3Client S3Client
        {
            get
            {
                if (_S3Client == null)
                {
                    // Built from S3Config, so the user agent choice made there applies to this
                    // client. Reading S3Client also builds S3Config if it is not yet cached.
                    _S3Client = new Amazon.S3.AmazonS3Client(this.AwsConfig.AccessKey, this.AwsConfig.SecretKey, this.S3Config);
                    this.Clients.Add(_S3Client);
                }

                return _S3Client;
            }
        }

        Amazon.S3.Transfer.TransferUtility _S3TransferUtility;
        public Amazon.S3.Transfer.TransferUtility S3TransferUtility
        {
            get
            {
                if (_S3TransferUtility == null)
                {
                    // Built from the keys and region directly, not from S3Config, so the
                    // GetUserAgentOverride set on that config is not used by this utility.
                    _S3TransferUtility = new Amazon.S3.Transfer.TransferUtility(this.AwsConfig.AccessKey, this.AwsConfig.SecretKey, Amazon.RegionEndpoint.GetBySystemName(this.AwsConfig.Region));
                    this.Clients.Add(_S3TransferUtility);
                }

                return _S3TransferUtility;
            }
        }

        AwsSQSClient _SQSClient;
        public AwsSQSClient SQSClient
        {
            get
            {
                if (_SQSClient == null)
                {
                    _SQSClient = new AwsSQSClient(this.AwsConfig);
                    this.Clients.Add(_SQSClient);
                }

                return _SQSClient;
            }
        }


        /// <summary>
        /// Disposes every client created through the properties above; clients that were never read
        /// were never created and need nothing.
        /// </summary>
        public void Dispose()
        {
            foreach (var client in Clients)
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }
        }
    }


    /// <summary>
    /// Queue is passed as QueueUrl in every request, so it must hold the queue URL rather than just
    /// the queue name.
    /// </summary>
    public class AwsFIFOClientConfig : AwsConfig
    {
        public string Queue { get; set; }
    }

    public class AwsFIFOClient<TData> : IDisposable where TData : class, new()
    {
        // core

        AwsSQSClient _Client;
        AwsFIFOClientConfig Config { get; set; }
        /// <summary>
        /// Created on first use from Config, which is an AwsConfig carrying the same keys and
        /// region.
        /// </summary>
        AwsSQSClient Client { get { return _Client = _Client ?? new AwsSQSClient(this.Config); } }

        /// <summary>
        /// Copies keys and region from awsConfig into a new config object, so later changes to
        /// awsConfig do not reach this client.
        /// </summary>
        public AwsFIFOClient(AwsConfig awsConfig, string queue)
        {
            this.Config = new AwsFIFOClientConfig
            {
                AccessKey = awsConfig.AccessKey,
                SecretKey = awsConfig.SecretKey,
                Region = awsConfig.Region,
                Queue = queue
            };
        }

        public AwsFIFOClient(AwsFIFOClientConfig config)
        {
            this.Config = config;
        }

        string Queued { get; set; }

        /// <summary>
        /// Asks for at most one message and waits up to one second for it. Returns null when none
        /// arrived; otherwise it wraps the single message.
        /// </summary>
        public AmazonLetter<TData> ReceiveLetter()
        {
            var receiveRequest = new ReceiveMessageRequest
            {
                MaxNumberOfMessages = 1,
                QueueUrl = this.Config.Queue,
                WaitTimeSeconds = 1
            };

            var receiveResponse = this.Client.ReceiveMessage(receiveRequest);

            if (receiveResponse.Messages.Count == 1)
            {
                return new AmazonLetter<TData>(receiveResponse.Messages[0]);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The letter's Receipt is the receipt handle from its receive. Any HTTP status other than
        /// 200 throws.
        /// </summary>
        public void DeleteLetter(AmazonLetter<TData> letter)
        {
            var deleteRequest = new DeleteMessageRequest
            {
                QueueUrl = this.Config.Queue,
                ReceiptHandle = letter.Receipt
            };

            var deleteResponse = this.Client.DeleteMessage(deleteRequest);

            if (deleteResponse.HttpStatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Message deletion not 200.");
            }
        }

        /// <summary>
        /// A visibility timeout of 0 makes the message receivable again at once, so a later
        /// ReceiveLetter call can pick it up. A status other than 200 throws.
        /// </summary>
        public void AbordLetter(AmazonLetter<TData> letter)
        {
            var visibilityRequest = new ChangeMessageVisibilityRequest
            {
                QueueUrl = this.Config.Queue,
                ReceiptHandle = letter.Receipt,
                VisibilityTimeout = 0
            };

            var visibilityResponse = this.Client.ChangeMessageVisibility(visibilityRequest);

            if (visibilityResponse.HttpStatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Message visibility not 200.");
            }
        }

        // { } core

        public void Dispose()
        {
            if (this.Client != null)
            {
                this.Client.Dispose();
            }
        }
    }
}
