using System;

using System.Collections.Generic;
using Newtonsoft.Json;
using Scout.Common14.Micros.Api;

namespace Scout.Common14.Micros
{
    /// <summary>
    /// This is the RDS version of the DynCursor object. These objects contain the data needed
    /// to look up the MICROS (SimphonyPosApi_xxx) data. 
    /// </summary>
    public class Cursor
    {
        public DateTime? OldestOpenedCheck_CheckOpenTime { get; set; }
        public DateTime? OldestClosedCheck_CheckOpenTime { get; set; }
        public DateTime? OldestStillOpenedCheck_CheckOpenTime { get; set; }
        public DateTime? LatestClosedCheck_OpenTime { get; set; }

        public DateTime? LatestCloseTime { get; set; }

        public DateTime? LookUpStartDate { get; set; }


        public List<Int32> CheckNumbers { get; set; }
        public DateTime? LatestCheckOpenTime { get; set; }

        /// <summary>
        /// Start of the current UTC month, back six months, back one day, back one millisecond.
        /// Example: month start July 1 00:00 gives January 1, then December 31 00:00, then December
        /// 30 23:59:59.999.
        /// </summary>
        public static DateTime DefaultLookUpStartDate()
        {
            DateTime defaultStartDate = DateTime.UtcNow.StartOfMonth();
            // Months are subtracted while the date is still the first of a month, so AddMonths
            // never has to clamp a day such as the 31st.
            defaultStartDate = defaultStartDate.AddMonths(-6);
            defaultStartDate = defaultStartDate.AddHours(-24);
            // The extra millisecond makes a check opened exactly on the day boundary fall after
            // the start.
            defaultStartDate = defaultStartDate.AddMilliseconds(-1); // start 1 millisecond earlier
            return defaultStartDate;
        }
    }
}
