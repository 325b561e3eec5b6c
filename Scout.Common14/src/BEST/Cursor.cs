/*
 * Groups the database rows of one invoice and derives from them the values that label its upload
 * and advance the day cursor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scout.Common14.BEST
{
    public class DBCursor
    {
        public DBCursor()
        {
        }
    }

    public class InvoiceCursor
    {
        [JsonIgnore]
        public int NoFacture
        {
            get
            {
                // Single throws when Records is empty or holds more than one invoice number.
                return Records.Select(x => x["NoFacture"].ToObject<int>()).Distinct().Single();
            }
        }

        [JsonIgnore]
        public DateTime MaxDate
        {
            get
            {
                return Records.Select(x => x["Date"].ToObject<DateTime>()).Max();
            }
        }

        [JsonIgnore]
        public int MaxRecordId
        {
            get
            {
                return Records.Select(x => x["ID"].ToObject<Int32>()).Max();
            }
        }

        [JsonIgnore]
        public string Id
        {
            get
            {
                // Combines the MaxDate ticks and the invoice number; for example, ticks 5000 and
                // invoice 42 give 5000-42. ApiClient also uses this as the local detail file name.
                return string.Format("{0}-{1}", MaxDate.Ticks.ToString(), NoFacture);
            }
        }
        /// <summary>
        /// Only DataVersion and Records are serialized; the derived values are marked JsonIgnore.
        /// </summary>
        public int? DataVersion { get; set; }
        public List<Newtonsoft.Json.Linq.JObject> Records { get; set; }
    }
}
