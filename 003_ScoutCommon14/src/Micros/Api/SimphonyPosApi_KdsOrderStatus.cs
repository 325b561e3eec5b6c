using System.Xml.Serialization;

namespace Scout.Common14.Micros.Api
{
    /// <summary>
    /// No members are shown, so it serializes as an empty element.
    /// </summary>
    public class SimphonyPosApi_KdsOrderStatus
    {
    }
}
