/*
 * Contract for refreshing a workspace's opened cursors, fetching its new checks, listing checks by
 * number with optional date and closed filters, and getting one check's detail as a string.
 */
using System;
using System.Collections.Generic;

using Scout.Common14.BEST;
using Scout.Common14.MaitreD;

namespace Scout.Common14.Micros
{
  public interface IApiHelper
  {
    void RefreshOpenedCursors(Workspace workspace);
    void FetchNewChecks(Workspace workspace);
    List<Api.SimphonyPosApi_CheckSummaryEx> GetChecks(IEnumerable<int> checkNumbers, DateTime? lookUpStartDate, bool? includeClosedCheck);
    string GetCheckDetail(int checkNumber, int? checkSeqNumber);
  }
}
