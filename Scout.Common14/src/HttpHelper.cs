/*
 * Helpers for Base64 text and for replaying a described HTTP request through WebClient.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Scout.Common14
{
    public static class HttpHelper
    {
        /// <summary>
        /// Encodes the text as UTF-8 bytes and then as Base64, which is the inverse of how Proxy
        /// decodes Base64Body. For example, "hi" gives "aGk=".
        /// </summary>
        public static string ToBase64Encoded(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Replays a request given as {Url, Method, Headers, Base64Body} and returns the body of
        /// the answer.
        /// </summary>
        public static string Proxy(JToken request)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                foreach (var header in (JObject)request["Headers"])
                {
                    client.Headers[header.Key] = (string)header.Value;
                }
                var body = Encoding.UTF8.GetString(Convert.FromBase64String((string)request["Base64Body"]));
                // The response body is decoded with the client's UTF-8 Encoding. On a non-success
                // status, WebClient throws a WebException instead of returning.
                return client.UploadString((string)request["Url"], (string)request["Method"], body);
            }
        }
    }
}
