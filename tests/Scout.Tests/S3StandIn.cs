/*
 * Gives every test one shared S3 endpoint and the AWS settings for it. Root finds the repository
 * by its solution file. Endpoint starts the stubs/s3.sh script once and publishes its URL in
 * AWS_ENDPOINT_URL_S3. AwsConfig reads Endpoint first, so the server is up before anyone uses the
 * returned settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Scout.Tests
{
    /// <summary>
    /// Points the AWS SDK at the S3 stand-in (stubs/s3.sh), starting one on a free port unless
    /// AWS_ENDPOINT_URL_S3 already names one.
    /// </summary>
    public static class S3StandIn
    {
        public const string Bucket = "scout-bucket";
        static readonly object Lock = new object();

        public static string Root
        {
            get
            {
                var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up one parent at a time; if no ancestor holds Scout.sln, Parent becomes
                // null and the next check throws.
                while (!File.Exists(Path.Combine(directory.FullName, "Scout.sln")))
                    directory = directory.Parent;
                return directory.FullName;
            }
        }

        public static string Endpoint
        {
            get
            {
                // The lock keeps tests that run in parallel from starting two servers.
                lock (Lock)
                {
                    var endpoint = System.Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3");
                    if (endpoint == null)
                    {
                        // Binding port 0 makes the system choose a free port; the listener is
                        // stopped at once so the script can bind that port itself.
                        var listener = new TcpListener(IPAddress.Loopback, 0);
                        listener.Start();
                        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                        listener.Stop();
                        var start = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, "stubs", "s3.sh") + " " + port + " " + Bucket + " " + Process.GetCurrentProcess().Id) { UseShellExecute = false, RedirectStandardOutput = true });
                        // Reading the script's output to the end waits until it closes stdout,
                        // which happens before the endpoint is published.
                        start.StandardOutput.ReadToEnd();
                        start.WaitForExit();
                        endpoint = "https://127.0.0.1:" + port;
                        // Setting the variable makes later calls return the same endpoint, and
                        // child processes started afterwards inherit it.
                        System.Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", endpoint);
                    }
                    return endpoint;
                }
            }
        }

        public static Scout.Common14.WorkerAwsConfig AwsConfig
        {
            get
            {
                var endpoint = Endpoint;
                return new Scout.Common14.WorkerAwsConfig { AccessKey = "test", SecretKey = "test", Region = "us-east-1", Bucket = Bucket };
            }
        }
    }
}
