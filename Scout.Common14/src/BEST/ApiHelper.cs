/*
 * Reads invoices from daily Access files in the given directory, each named yyyyMMdd.mdb. It finds
 * the next day file after a cursor and detects which of two table layouts a file has. It then
 * queries rows past a numeric cursor and groups them by invoice number into InvoiceCursor objects
 * tagged with a data version.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;

namespace Scout.Common14.BEST
{
    public class ApiHelper
    {
        private DirectoryInfo ZDirectory { get; set; }

        public ApiHelper(DirectoryInfo zDirectory)
        {
            ZDirectory = zDirectory;
        }

        /// <summary>
        /// Returns the earliest *.mdb day later than cursor: the yyyyMMdd names are sorted, since
        /// not every file system lists them in order.
        /// </summary>
        public DateTime? GetNextDay(DateTime cursor)
        {
            return ZDirectory
            .GetFiles("*.mdb")
            .OrderBy(x => x.Name)
            .Select(x => ToDay(x))
            .Where(x => (x == null ? false : cursor < x.Value))
            .FirstOrDefault();
        }

        public List<InvoiceCursor> GetInvoices(CursorMode mode, DateTime day, int cursor)
        {
            // recordId mode filters on the table's own ID column; any other mode uses seconds
            // since 1970 computed from Day.Date.
            if (mode == CursorMode.recordId)
            {
                return GetInvoices_UsingId(day, cursor);
            }

            return GetInvoices_UsingDate(day, cursor);
        }

        private List<InvoiceCursor> GetInvoices_UsingId(DateTime day, int cursor)
        {
            // Rows whose NoFacture is not an integer token, such as null, are dropped; the rest
            // are grouped per invoice and tagged DataVersion 16.
            return DBHelper.ExecuteReaderToJson(
                 DbFile(day), string.Format("SELECT * FROM DAY WHERE ID > {0}", cursor))
                 .Where(x => x["NoFacture"].Type == JTokenType.Integer)
                 .GroupBy(x => x["NoFacture"].Value<Int32>())
                 .Select(x => new InvoiceCursor { DataVersion = 16, Records = x.ToList() })
                 .ToList();
        }

        private List<InvoiceCursor> GetInvoices_UsingDate(DateTime day, int cursor)
        {
            var dbFile = DbFile(day);
            var epoch = "#1/1/1970#";
            // The computed column is aliased ID so that MaxRecordId works the same way in both
            // modes. For example, with cursor 1000 only rows dated more than 1000 seconds after
            // 1970 come back. These groups are tagged DataVersion 10.
            return DBHelper.ExecuteReaderToJson(
                dbFile, string.Format("SELECT DateDiff('s', {0}, Day.Date) as ID, * FROM Day WHERE {1} < DateDiff('s', {2}, Day.Date)", epoch, cursor, epoch))
                .Where(x => x["NoFacture"].Type == JTokenType.Integer)
                .GroupBy(x => x["NoFacture"].Value<Int32>())
                .Select(x => new InvoiceCursor { DataVersion = 10, Records = x.ToList() })
                .ToList();

        }

        private FileInfo DbFile(DateTime day)
        {
            return new FileInfo(Path.Combine(ZDirectory.FullName, ToDBFileName(day)));
        }

        private string ToDBFileName(DateTime day)
        {
            return day.ToString("yyyyMMdd") + ".mdb";
        }

        private DateTime? ToDay(FileInfo dbFile)
        {
            // EndsWith is case-sensitive, so only names ending in lower-case .mdb become days.
            if (dbFile.Name.EndsWith(".mdb"))
            {
                var date = default(DateTime);
                // The whole stem must be exactly a valid yyyyMMdd date; anything else returns
                // null, and GetNextDay skips it.
                if (DateTime.TryParseExact(
                        dbFile.Name.Substring(0, dbFile.Name.Length - ".mdb".Length),
                        "yyyyMMdd",
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeLocal,
                        out date))
                {
                    return date;
                }
            }

            return null;
        }

        public CursorMode GetCursorMode(DateTime day)
        {
            var dbFile = DbFile(day);

            // Day, Interets and Paiement must all be readable; Customer and ServiceNo together
            // mark the layout that uses record IDs.
            if (DBHelper.IsTablesExists(dbFile, new List<string>
            {
                "Day",
                "Interets",
                "Paiement"
            }))
            {
                if (DBHelper.IsTablesExists(dbFile, new List<string>
                {
                    "Customer",
                    "ServiceNo"
                }))
                {
                    return CursorMode.recordId;
                }

                return CursorMode.dateSeconds;
            }

            // Tick catches this exception and tries again on a later tick.
            throw new Exception("Unable to figure data structure for dbFile.");
        }
    }
}
