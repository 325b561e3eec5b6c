/*
 * Carries point-of-sale calls through cloud storage instead of contacting the host. GetChecks and
 * GetCheckDetail build a typed request with the base class helpers and hand it to Request. Request
 * wraps it in a SOAP envelope, describes an HTTP POST as JSON, uploads that to an inbound key and
 * polls for the outbound key with the same request id. The reply is downloaded to a temporary
 * folder and parsed back into the typed response, and the wanted field is returned, or null when
 * parsing fails. Each call blocks its thread for up to two minutes and throws if no reply appears.
 */
using Amazon.S3.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Scout.Common14.Aws;
using Scout.Common14.Micros.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;

namespace Scout.Common14.Micros
{
    /// <summary>
    /// Sends each request as a JSON file to storage and waits for the relay to write the reply
    /// under the same request id.
    /// </summary>
    public class ApiProxyHelper : ApiHelperBase
    {
        /// <summary>
        /// Host is copied into the Url field of every request description.
        /// </summary>
        private string Host { get; set; }
        /// <summary>
        /// ProxyId names the folder context/{ProxyId} that holds both request and reply keys.
        /// </summary>
        private Guid ProxyId { get; set; }
        private AwsHelper AwsHelper { get; set; }
        /// <summary>
        /// Nothing sets or reads FillMock.
        /// </summary>
        public bool? FillMock { get; set; }
        public ApiProxyHelper(string host, Guid proxyId, AwsConfig awsConfig)
        {
            Host = host;
            ProxyId = proxyId;
            // The delegates give AwsHelper the proxy id as text and pass keys through unchanged.
            AwsHelper = new AwsHelper(awsConfig,
                "proxy-bucket.example",
                () => { return ProxyId.ToString(); },
                (key) => { return key; });
        }


        public override List<SimphonyPosApi_CheckSummaryEx> GetChecks(IEnumerable<int> checkNumbers,
            DateTime? lookUpStartDate,
             bool? includeClosedCheck)
        {
            // Null or empty checkNumbers and null options are left out, so GetChecks(null, date,
            // true) sends only the date and the closed-check flag.
            var request = CreateGetCheckRequest(checkNumbers, lookUpStartDate, includeClosedCheck);
            Guid requestId = Guid.NewGuid();
            string rawResponse = null;
            // Null comes back when the reply cannot be parsed, and RefreshOpenedCursors and
            // FetchNewChecks then change nothing; a response with a failed OperationalResult still
            // yields whatever Checks holds.
            return Request<SimphonyPosApi_CheckRequest, SimphonyPosApi_CheckResponse>("GetChecks",
            Host,
            AwsHelper,
            ProxyId,
            requestId,
            "GetChecks",
            "ppCheckFilter",
            "GetChecksResponse",
            "ppChecksResponse",
            request,
            ref rawResponse)?.Checks;
        }

        public override string GetCheckDetail(int checkNumber, int? checkSeqNumber)
        {
            var request = CreateGetCheckDetailRequest(checkNumber, checkSeqNumber);
            Guid requestId = Guid.NewGuid();
            string rawResponse = null;
            // The detail is returned as a string; ApiClient saves it verbatim and parses it with
            // CheckCursor.LoadObj.
            return Request<SimphonyPosApi_CheckDetailRequest, SimphonyPosApi_CheckDetailResponse>("GetCheckDetail",
            Host,
            AwsHelper,
            ProxyId,
            requestId,
            "GetCheckDetail",
            "ppCheckDetailFilter",
            "GetCheckDetailResponse",
            "ppCheckDetailResponse",
            request,
            ref rawResponse)?.CheckDetail;
        }

        /// <summary>
        /// A new request id for each call keeps inbound and outbound keys unique:
        /// context/{proxy}/inbound/{id}.microsrequest.json and the matching outbound key.
        /// </summary>
        protected virtual TResponse Request<TRequest, TResponse>(string action,
            string host,
            AwsHelper awsHelper,
            Guid proxyId,
            Guid requestId,
            string requestOuterName,
            string requestInnerName,
            string responseOuterName,
            string responseInnerName,
            TRequest requestObj,
            ref string raw)
            where TRequest : new()
            where TResponse : SimphonyPosApi_Response, new()
        {
            JObject header = new JObject();
            // These headers match a SOAP 1.1 POST, and SOAPAction carries the action name, for
            // example "GetChecks".
            header["Content-Type"] = "text/xml;charset=UTF-8";
            header["SOAPAction"] = action;

            string requestXml = SoapHelper.ToXml(requestObj,
                    requestOuterName,
                    requestInnerName);
            var jsonObj = new
            {
                Url = Host,
                Method = "POST",
                Headers = header,
                Base64Body = HttpHelper.ToBase64Encoded(requestXml),
            };

            // The anonymous object becomes {Url, Method, Headers, Base64Body}, the shape written
            // to storage for the relay.
            JObject requestJson = JObject.FromObject(jsonObj);

            var bucketName = "proxy-bucket.example";
            var inboundPath = string.Format("context/" + proxyId.ToString() + "/{0}/" + requestId.ToString() + ".microsrequest.json", "inbound");
            var s3InboundFile = new S3FileInfo(awsHelper.S3Client, bucketName, inboundPath);
            var outboundPath = string.Format("context/" + proxyId.ToString() + "/{0}/" + requestId.ToString() + ".microsrequest.json", "outbound");
            var s3OutboundFile = new S3FileInfo(awsHelper.S3Client, bucketName, outboundPath);

            // Both keys are built before the upload, so the loop below only has to test whether
            // the outbound key exists.
            awsHelper.S3_UploadJson(s3InboundFile, requestJson);

            var time = DateTime.Now;
            // Checks storage every two seconds for up to 120 seconds, about 60 tries, and then
            // throws.
            while ((DateTime.Now - time).TotalSeconds < 120)
            {
                if (awsHelper.S3_Exists(outboundPath))
                {
                    var outDir = Win32Helper.GetTempDirectory();
                    awsHelper.S3_Download(outboundPath, outDir);
                    // The download goes into a new temporary folder, so its single file is the
                    // reply.
                    var outFile = outDir.GetFiles().First();
                    var outData = File.ReadAllText(outDir.GetFiles().First().FullName);
                    // raw gets the unparsed reply text even when parsing later yields null.
                    raw = outData;
                    outFile.Delete();
                    // The folder is deleted after its only file, since DirectoryInfo.Delete
                    // without recursion needs an empty folder.
                    outDir.Delete();

                    // Because TResponse is a class, Read gives null on an empty body, a parse
                    // error or an unexpected shape.
                    var response = SoapHelper.Read<TResponse>(outData,
                                    responseOuterName,
                                    responseInnerName);

                    // A failed response is logged and still returned; callers get null fields
                    // through "?.".
                    if (response == null || !response.OperationalResult.Success)
                    {
                        Console.WriteLine(action + "failed. Error Code: {0}, Error Message: {1}",
                            response?.OperationalResult?.ErrorCode,
                            response?.OperationalResult?.ErrorMessage);
                    }

                    return response;
                }

                // The sleep blocks the caller, so one Tick can wait up to 120 seconds per request.
                System.Threading.Thread.Sleep(2000);
            }
            throw new Exception("Unable to proxy request.");
        }
    }
}
