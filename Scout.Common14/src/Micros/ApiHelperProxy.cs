using Scout.Common14.Micros.Api;

namespace Scout.Common14.Micros
{
    /// <summary>
    /// This proxy is included to avoid breaking changes in Insights
    /// </summary>
    public class ApiHelperProxy : ApiHelper
    {
        /// <summary>
        /// Adds nothing. All behaviour comes from ApiHelper, so existing callers keep the same type
        /// name.
        /// </summary>
        public ApiHelperProxy() : base(null)
        {

        }
    }
}
