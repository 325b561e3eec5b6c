/*
 * Holds the success flag, error code and error text that ApiHelper.Request checks and logs for
 * each reply.
 */
using System.Xml.Serialization;

namespace Scout.Common14.Micros.Api
{
    public class SimphonyPosApi_OperationalResult
    {
        public bool Success { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
