/*
 * Holds the state persisted between polls. A CheckCursor tracks one check by number and sequence
 * through three stages: open, closed, and detailed once a close time is set. The Workspace keeps
 * cursors keyed by Id, plus the open time of the newest check seen, which bounds the next fetch.
 */
using Newtonsoft.Json;
using Scout.Common14.Micros.Api;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Scout.Common14.Micros
{
    public class CheckCursor
    {
        public int CheckNumber { get; set; }
        public int CheckSeq { get; set; }
        public DateTime CheckOpenTime { get; set; }
        public bool Closed { get; set; }
        public DateTime? CheckCloseTime { get; set; }
        public CheckCursor() { }
        public CheckCursor(SimphonyPosApi_CheckSummaryEx check,
            bool closed)
        {
            CheckNumber = check.CheckNum;
            CheckSeq = check.CheckSeq;
            CheckOpenTime = check.CheckOpenTime;
            Closed = closed;
        }
        [JsonIgnore]
        public string Id { get { return string.Format("{0}-{1}", CheckNumber, CheckSeq); } }
        [JsonIgnore]
        public bool Opened { get { return !Closed; } }
        /// <summary>
        /// The close time is set only after the check detail has been fetched and saved, so
        /// Detailed means a detail file exists for upload.
        /// </summary>
        [JsonIgnore]
        public bool Detailed { get { return CheckCloseTime.HasValue; } }
        [JsonIgnore]
        public bool Undetailed { get { return !Detailed; } }

        public static XmlDocument LoadXml(string xmlStr)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlStr);
            return xmlDoc;
        }

        /// <summary>
        /// Parses a check detail reply into an object whose root element is named Check.
        /// </summary>
        public static CheckDetail_Check LoadObj(string xmlStr)
        {
            return XmlHelper.ToObject<CheckDetail_Check>(xmlStr, "Check");
        }
    }
    public class Workspace
    {
        /// <summary>
        /// Starts the first fetch from the start of the current UTC month, minus six months, minus
        /// another 24 hours.
        /// </summary>
        public static DateTime DefaultLatestOpenCheckTime()
        {
            var now = DateTime.UtcNow;
            var t = now.StartOfMonth().AddMonths(-6);
            t = t.AddHours(-24);
            return t;
        }

        public static DateTime Get4HoursAgo()
        {
            var now = DateTime.UtcNow;
            now = now.AddHours(-4);
            return now;
        }

        public DateTime? LatestOpenCheckTime { get; set; } = DefaultLatestOpenCheckTime();
        /// <summary>
        /// Keyed by CheckCursor.Id; ApiClient removes each entry once its detail has been uploaded.
        /// </summary>
        public Dictionary<string, CheckCursor> Cursors = new Dictionary<string, CheckCursor>();
    }
}
