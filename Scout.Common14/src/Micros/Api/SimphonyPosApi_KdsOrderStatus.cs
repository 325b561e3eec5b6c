using System.Xml.Serialization;

namespace Scout.Common14.Micros.Api
{
    /// <summary>
    /// It has no members, so it serializes as an empty element.
    /// </summary>
    public class SimphonyPosApi_KdsOrderStatus
    {
    }
}
