/*
 * Persisted progress of the export: the day being read, the cursor within it, the detected table
 * layout and the last finished day.
 */
using System;

namespace Scout.Common14.BEST
{
    public class Workspace
    {
        public DateTime? Day { get; set; }
        public int RecordId { get; set; }
        public CursorMode? CursorMode { get; set; }

        public static DateTime DefaultLatestDayDone()
        {
            // If StartOfMonth gives the first of the month at midnight, the result is 24 hours
            // before the first of the month three months back. The first file of that month is
            // then strictly later and gets picked.
            var start = DateTime.UtcNow.StartOfMonth();
            start = start.AddMonths(-3);
            return start.AddHours(-24);
        }

        public void ResetCursor()
        {
            RecordId = 0;
            CursorMode = null;
        }

        /// <summary>
        /// The initializer also applies when JSON without this property is loaded.
        /// </summary>
        public DateTime LatestDayDone { get; set; } = DefaultLatestDayDone();
    }
}
