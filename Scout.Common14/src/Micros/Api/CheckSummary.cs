#region Usings
using System;
#endregion Usings


namespace Scout.Common14.Micros.Api
{
    #region Checks Classes
    #region  SimphonyPosApi_CheckSummary

    /// <summary>
    /// Lightweight representation of a check returned by SimphonyPosApi_GetCheckSummary results
    /// (subset of columns from SecureReportingDWH..Checks)
    /// All attributes are public
    /// </summary>
    public class SimphonyPosApi_CheckSummary
    {
        /// <summary>
        /// CheckSeq pairs with CheckNum in Id(), so the two are read together rather than CheckNum
        /// alone.
        /// </summary>
        public int CheckSeq { get; set; }
        public int CheckNum { get; set; }
        public int CheckEmployeeObjectNum { get; set; }
        public int CheckRevenueCenterObjectNum { get; set; }
        public int CheckLastWorkstationOwner { get; set; }
        public int CheckCurrentlyOpenOnWorkstation { get; set; }
        public int CheckTableObjectNum { get; set; }
        public int CheckTableGroup { get; set; }
        public int CheckOrderType { get; set; }
        public string CheckID { get; set; }
        /// <summary>
        /// The total due is held as text, so callers parse it before doing any arithmetic.
        /// </summary>
        public string CheckTotalDue { get; set; }
        public DateTime CheckLastServiceTime { get; set; }
        public DateTime CheckOpenTime { get; set; }
        public DateTime CheckAutoFireTime { get; set; }
        /// <summary>
        /// These Int16 fields are flags carried as small integers rather than bools.
        /// </summary>
        public Int16 CheckInTraining { get; set; }
        public Int16 CheckInsufficientBeverage { get; set; }
        public Int16 CheckTransferedToDriver { get; set; }
        public Int16 CheckIsDelayedOrder { get; set; }
        public Int16 CheckIsFutureOrder { get; set; }
    }

    #endregion

    #region SimphonyPosApi_CheckSummaryEx

    /// <summary>
    /// Extended check summary: contains additional information not directly returned by 
    /// SimphonyPosApi_GetCheckSummary
    /// </summary>
    public class SimphonyPosApi_CheckSummaryEx : SimphonyPosApi_CheckSummary // extended 
    {
      // last known KDS status for the check: check summary table (SecureReportingDWH..Checks)
      // does not include KDS status so we have to lookup/track data.
      public SimphonyPosApi_KdsOrderStatus LastKnownKdsOrderStatus { get; set; }

      // history of KDS order status
      public System.Collections.Generic.List<SimphonyPosApi_KdsOrderStatus> KdsOrderStatusHistory { get; set; }

    }

    /// <summary>
    /// Extension helpers for the extended check summary.
    /// </summary>
    public static class SimphonyPosApi_CheckSummaryEx_Extensions
    {
      /// <summary>
      /// Builds a display key from check number and sequence, e.g. CheckNum 12 and CheckSeq 345
      /// give "12-345".
      /// </summary>
      public static string Id(this SimphonyPosApi_CheckSummaryEx check)
      {
        return String.Format("{0}-{1}",check.CheckNum,check.CheckSeq);
      }
    }
    #endregion

  #region SimphonyPosApi_CheckRequest
  /// <summary>
  /// Object representation of GetCheckSummary request parameters
  /// </summary>
  public class SimphonyPosApi_CheckRequest
  {
      public string VendorCode { get; set; }
      /// <summary>
      /// Check numbers to filter on; the list may be null, since nothing here initialises it.
      /// </summary>
      public System.Collections.Generic.List<int> CheckNumbers { get; set; }
      public int EmployeeObjectNum { get; set; }
      public int RvcObjectNum { get; set; }

      // if checks are being filtered by KDS status
      public int OrderTypeID { get; set; }
      /// <summary>
      /// KDS status values to filter on, using the bit values listed on
      /// SimphonyPosApi_CheckResponse.Checks.
      /// </summary>
      public System.Collections.Generic.List<int> KdsOrderStatus { get; set; }

      // being a responsible POS adapter, the calling code should pass the latest date 
      // e.g. startup date of the service... that way we won't pick up stale checks from earlier on the POS
      public System.DateTime LookUpStartDate { get; set; }

      // should we return closed checks in polling results or just un-closed ones
      // (caller should pass false here to filter-out closed checks)
      public bool IncludeClosedCheck { get; set; }

  }
  #endregion

  #region SimphonyPosApi_Response
  /// <summary>
  /// Base class for SimphonyPosApi responses 
  /// (rationale: every response pertains to an operation which has an operational status and a POS api response, we may want to 
  /// add more in the future - e.g. in case maybe we collect some telemetry from the POS API so: handle that from a 
  /// single descendant class so it does not have to be re-added to every other SimphonyPosApi_xxxResponse class
  /// </summary>
  public class SimphonyPosApi_Response
  {
      // status attributed by the POS adapter code that is executing the POS api
      public SimphonyPosApi_OperationalResult OperationalResult { get; set; }
  }
  #endregion

  #region SimphonyPosApi_CheckReply
  /// <summary>
  /// Representation of checks returned by GetCheckSummary
  /// </summary>

  public class SimphonyPosApi_CheckResponse : SimphonyPosApi_Response //arguably: this object could be cast completely as an array of SimphonyPosApi_CheckSummaryEx: this class would not be needed then...
  {

      // list of checks summary
      //  This list will consist of the subset of columns of SecureReportingDWH..Checks
      //  (with the exception) KDS status because GetCheckSummary does not include KDS status:
      //          KdsOrderStatus_Ordered     = 1
      //          KdsOrderStatus_Deleted     = 2
      //          KdsOrderStatus_Fired       = 4          
      //          KdsOrderStatus_Held        = 8	
      //          KdsOrderStatus_Voided      = 16 (wait=16, cancel=20) 
      //          KdsOrderStatus_Suspended   = 32	
      public System.Collections.Generic.List<SimphonyPosApi_CheckSummaryEx> Checks { get; set; }

  }

  #endregion
  #endregion

}
