/*
 * Holds the workspace logic shared by all helpers, while subclasses supply the transport for
 * GetChecks and GetCheckDetail. RefreshOpenedCursors closes cursors the host no longer lists as
 * open. FetchNewChecks finds checks opened after the workspace's LatestOpenCheckTime, adds a
 * cursor for each marked open or closed, and moves that time forward.
 */
using Scout.Common14.Micros.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scout.Common14.Micros
{
    public abstract class ApiHelperBase : IApiHelper
    {
        public abstract List<SimphonyPosApi_CheckSummaryEx> GetChecks(IEnumerable<int> checkNumbers,
            DateTime? lookUpStartDate,
            bool? includeClosedCheck);

        public abstract string GetCheckDetail(int checkNumber, int? checkSeqNumber);

        protected SimphonyPosApi_CheckRequest CreateGetCheckRequest(IEnumerable<int> checkNumbers,
            DateTime? lookUpStartDate,
            bool? includeClosedCheck)
        {
            SimphonyPosApi_CheckRequest request = new SimphonyPosApi_CheckRequest();

            // A null or empty list leaves CheckNumbers unset, so the request is not filtered by
            // number.
            if (checkNumbers != null && checkNumbers.Any())
            {
                request.CheckNumbers = checkNumbers.ToList();
            }

            if (lookUpStartDate.HasValue)
            {
                request.LookUpStartDate = lookUpStartDate.Value;
            }
            if (includeClosedCheck.HasValue)
            {
                request.IncludeClosedCheck = includeClosedCheck.Value;
            }
            return request;
        }

        protected SimphonyPosApi_CheckDetailRequest CreateGetCheckDetailRequest(int checkNumber, int? checkSeqNumber)
        {
            SimphonyPosApi_CheckDetailRequest request = new SimphonyPosApi_CheckDetailRequest
            {
                CheckNumber = checkNumber
            };

            if (checkSeqNumber.HasValue)
            {
                request.CheckSeqNumber = checkSeqNumber.Value;
            }

            return request;
        }

        /// <summary>
        /// An open cursor that the host no longer lists as open is marked closed. Closed and
        /// unknown checks are both treated as closed here. A failed reply (no list) changes
        /// nothing.
        /// </summary>
        public void RefreshOpenedCursors(Workspace workspace)
        {
            // The query is lazy and runs again on each use; setting Closed inside the loop does
            // not disturb it, because each cursor is tested before it is yielded.
            var openCursors = workspace.Cursors.Values.Where(x => x.Opened);
            if (openCursors.Any())
            {
                // Passing false for includeClosedCheck asks for open checks only, so any cursor
                // missing from the reply is taken as closed.
                var openChecks = GetChecks(openCursors.Select(x => x.CheckNumber), null, false);
                if (openChecks == null)
                {
                    return;
                }
                foreach (var openedCursor in openCursors)
                {
                    if (!openChecks.Any(x => x.Id() == openedCursor.Id))
                    {
                        openedCursor.Closed = true;
                    }
                }
            }
        }

        public void FetchNewChecks(Workspace workspace)
        {
            // Asks for all checks, open and closed, from the watermark onward; Value throws if
            // LatestOpenCheckTime is null.
            var allChecks = GetChecks(null, workspace.LatestOpenCheckTime.Value, true);
            if (allChecks == null)
            {
                return;
            }
            // The comparison is strict, so a check opened exactly at the watermark is not added
            // twice: with the watermark at 10:00, checks opened at 10:00 and 10:05 leave only the
            // 10:05 one, and the watermark becomes 10:05.
            allChecks = allChecks.Where(x => workspace.LatestOpenCheckTime.Value < x.CheckOpenTime).ToList();
            if (allChecks.Any())
            {
                // A second query asks which of the new checks are still open; the rest of the
                // first list are treated as closed.
                var openChecks = GetChecks(allChecks.Select(x => x.CheckNum).ToList(), null, false);
                if (openChecks == null)
                {
                    return;
                }

                var closedChecks = allChecks.Where(x => !openChecks.Any(y => y.Id() == x.Id()));

                foreach (var x in openChecks)
                {
                    // The indexer overwrites any cursor already stored under the same Id.
                    workspace.Cursors[x.Id()] = new CheckCursor(x, false);
                }

                foreach (var x in closedChecks)
                {
                    workspace.Cursors[x.Id()] = new CheckCursor(x, true);
                }

                workspace.LatestOpenCheckTime = allChecks.Max(x => x.CheckOpenTime);
            }
        }
    }
}
