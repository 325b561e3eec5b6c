#region Using

using System;

#endregion

namespace Scout.Common14.Micros.Api
{
  #region Checks Request Classes
  /// <summary>
  /// Object representation of GetCheckDetail request parameters
  /// </summary>
  public class SimphonyPosApi_CheckDetailRequest
  {
      public string VendorCode { get; set; }
      public int CheckNumber { get; set; }
      public int CheckSeqNumber { get; set; }

  }
  /// <summary>
  /// Carries the raw check detail XML, along with the operational result inherited from the base
  /// response.
  /// </summary>
  public class SimphonyPosApi_CheckDetailResponse : SimphonyPosApi_Response
  {
      // xml string returned by GetCheckDetail
      public string CheckDetail { get; set; }
  }

  /// <summary>
  /// CheckDetail simplified object representation
  /// </summary>
  public class CheckDetail_Check
  {
      // first node in the Checkdetail object. 
      // Should look like <Chk>check detail including checksummary<Chk>
      public CheckDetail_Summary Summary { get; set; }
  }


  /// <summary>
  /// Summary fields read from the first node of a check detail.
  /// </summary>
  public class CheckDetail_Summary
  {
      // OpnCheckNum
      public int CheckNumber { get; set; }

      // first item sent
      public DateTime CheckOpenTime { get; set; }

      // last item (time of data fetch)
      public DateTime CheckCloseTime { get; set; }

      /// <summary>
      /// An unset DateTime has year 1, so any other year means a close time was recorded.
      /// </summary>
      public bool IsRelevant()
      {
          //is relevant if this check has been closed before
          return CheckCloseTime.Year != 1;
      }

  }
  #endregion
}
