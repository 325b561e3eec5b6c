
/*
 * Extension method that turns a check-detail response's CheckDetail string into a
 * CheckDetail_Check by calling XmlHelper.ToObject with "Check".
 */
namespace Scout.Common14.Micros.Api
{
    public static class SimphonyPosApi_CheckDetailResponse_Extensions
    {
       
        public static CheckDetail_Check CheckDetailObj(this SimphonyPosApi_CheckDetailResponse response)
        {
            return XmlHelper.ToObject<CheckDetail_Check>(response.CheckDetail, "Check");
        }
    }
}
