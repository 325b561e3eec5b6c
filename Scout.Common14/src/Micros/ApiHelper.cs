/*
 * Sends SOAP requests over HTTP to the configured host. Each call builds its request object with
 * the base class, wraps it in an envelope with SoapHelper.ToXml, posts it with WebClient and
 * unwraps the reply with SoapHelper.Read. A reply that cannot be parsed gives null, which the base
 * class treats as failure, and failures are also written to the console.
 */
using Newtonsoft.Json;
using Scout.Common14.Micros.Api;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Scout.Common14.Micros
{
    public class ApiHelper : ApiHelperBase
    {
        private string Host { get; set; }
        public ApiHelper(string host)
        {
            Host = host;
        }

        public override List<SimphonyPosApi_CheckSummaryEx> GetChecks(IEnumerable<int> checkNumbers,
            DateTime? lookUpStartDate,
            bool? includeClosedCheck)
        {
            SimphonyPosApi_CheckRequest request = CreateGetCheckRequest(checkNumbers, lookUpStartDate, includeClosedCheck);

            // If the host contains the mock path segment, it is swapped for one specific to this
            // operation; any other host is used as given.
            var host = Host.Replace("apiary-mock.com/MOCK_ID", "apiary-mock.com/13");
            string rawResponse = null;
            // The null-conditional makes an unparsed reply return null instead of throwing;
            // callers in ApiHelperBase stop on null.
            return Request<SimphonyPosApi_CheckRequest, SimphonyPosApi_CheckResponse>("GetChecks",
            host,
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

            var host = Host.Replace("apiary-mock.com/MOCK_ID", "apiary-mock.com/14");
            string rawResponse = null;
            return Request<SimphonyPosApi_CheckDetailRequest, SimphonyPosApi_CheckDetailResponse>("GetCheckDetail",
            host,
            "GetCheckDetail",
            "ppCheckDetailFilter",
            "GetCheckDetailResponse",
            "ppCheckDetailResponse",
            request,
            ref rawResponse)?.CheckDetail;
        }

        /// <summary>
        /// The two outer and inner names must match the element names the host expects and sends,
        /// because SoapHelper.Read returns null when they differ.
        /// </summary>
        protected virtual TResponse Request<TRequest, TResponse>(string action,
            string host,
            string requestOuterName,
            string requestInnerName,
            string responseOuterName,
            string responseInnerName,
            TRequest requestObj,
            ref string raw)
            where TRequest : new()
            where TResponse : SimphonyPosApi_Response, new()
        {

            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml;charset=UTF-8";
                client.Headers["SOAPAction"] = action;
                client.Encoding = Encoding.UTF8;

                string requestData = SoapHelper.ToXml(requestObj,
                    requestOuterName,
                    requestInnerName);

                // UploadString throws a WebException on an HTTP error status; it is not caught
                // here and reaches the caller of Tick.
                string responseData = client.UploadString(host, "POST", requestData);

                var response = SoapHelper.Read<TResponse>(responseData,
                    responseOuterName,
                    responseInnerName);

                // A reply with Success false is only logged, not discarded, so callers still
                // receive whatever list it carries.
                if (response == null || !response.OperationalResult.Success)
                {
                    Console.WriteLine("requestXml");
                    Console.WriteLine(requestData);

                    Console.WriteLine("responseStr");
                    Console.WriteLine(responseData);

                    Console.WriteLine(action + "failed. Error Code: {0}, Error Message: {1}",
                        response?.OperationalResult?.ErrorCode,
                        response?.OperationalResult?.ErrorMessage);
                }

                return response;
            }
        }
    }
}
