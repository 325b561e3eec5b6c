/*
 * Runs network and TLS diagnostics and reports each as a JSON object with the test name, URL and
 * outcome. Errors go into an "Exception" field instead of propagating. SetTLS changes the
 * process-wide security protocol, which affects every later request, including the Get-based
 * tests. TestTLS12_S3Bucket leaves its verdict in the static ISAWSAtLeastTLS12 flag, so other code
 * can read it after the test has run.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using Newtonsoft.Json.Linq;

namespace Scout.Common14
{
    /// <summary>
    /// Network and TLS checks. Each returns what it found as JSON, and a failure is a result,
    /// not an exception.
    /// </summary>
    public static class TLSHelper
    {
        /// <summary>
        /// Set by TestTLS12_S3Bucket.
        /// </summary>
        public static bool ISAWSAtLeastTLS12 { get; set; }

        /// <summary>
        /// The S3 endpoint the SDK is pointed at, else the public one.
        /// </summary>
        static Uri S3Endpoint => new Uri(System.Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") ?? "https://s3.amazonaws.com");

        static JObject Get(string test, string url)
        {
            // The protocol is captured before the request, so the result shows which protocols
            // were allowed when the test ran.
            var result = new JObject { ["Test"] = test, ["Url"] = url, ["SecurityProtocol"] = ServicePointManager.SecurityProtocol.ToString() };
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // The timeout is 10000 ms, so a host that does not answer within 10 seconds ends
                // up as an Exception entry.
                request.Timeout = 10000;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    // HttpWebRequest throws on error statuses such as 404 or 500, so only success
                    // codes reach this line; error statuses are reported through the catch
                    // instead.
                    result["StatusCode"] = (int)response.StatusCode;
                    result["Body"] = reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                result["Exception"] = e.Message;
            }
            return result;
        }

        public static JToken TestNet()
        {
            return Get("Net", "http://www.msftconnecttest.com/connecttest.txt");
        }

        public static JToken NegociateTLS_howmyssl()
        {
            return Get("howsmyssl", "https://www.howsmyssl.com/a/check");
        }

        public static JToken SetTLS(SecurityProtocolType protocol)
        {
            ServicePointManager.SecurityProtocol = protocol;
            // The setting is read back, so the JSON shows the value actually in effect.
            return new JObject { ["Test"] = "SetTLS", ["SecurityProtocol"] = ServicePointManager.SecurityProtocol.ToString() };
        }

        /// <summary>
        /// A TLS 1.2 handshake with the S3 endpoint; certificates are checked as for any web
        /// request of the process.
        /// </summary>
        public static JToken TestTLS12_S3Bucket()
        {
            var endpoint = S3Endpoint;
            var result = new JObject { ["Test"] = "TLS12_S3", ["Url"] = endpoint.ToString() };
            try
            {
                using (var client = new TcpClient(endpoint.Host, endpoint.Port))
                using (var ssl = new SslStream(client.GetStream(), false, (sender, certificate, chain, errors) =>
                    ServicePointManager.ServerCertificateValidationCallback?.Invoke(sender, certificate, chain, errors) ?? errors == SslPolicyErrors.None))
                {
                    // Only TLS 1.2 is offered and revocation is not checked; a server that refuses
                    // the handshake makes this throw.
                    ssl.AuthenticateAsClient(endpoint.Host, null, SslProtocols.Tls12, false);
                    result["Protocol"] = ssl.SslProtocol.ToString();
                    // Since only TLS 1.2 is offered, a completed handshake always sets the flag to
                    // true.
                    ISAWSAtLeastTLS12 = ssl.SslProtocol >= SslProtocols.Tls12;
                }
            }
            catch (Exception e)
            {
                // Clears any success left by an earlier run, so the flag reflects only the latest
                // attempt.
                ISAWSAtLeastTLS12 = false;
                result["Exception"] = e.Message;
            }
            return result;
        }
    }
}
