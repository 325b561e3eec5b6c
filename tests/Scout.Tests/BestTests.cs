/*
 * Checks that ApiClient reads each day file under a Restaurant/Z folder and uploads every invoice,
 * grouped by NoFacture, as one artefact in S3. It also checks that a worker pointed at the folder
 * through RESTOCK_BEST_PATH does the same. Day files are tab-separated text with [Section]
 * headers, written into .mdb files. Uploaded invoices are listed back under the workspace's
 * artefact prefix and identified by the number in their key. Both tests first delete the
 * machine-wide cursor folder, so progress left by an earlier run cannot hide an invoice.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Amazon.S3.Model;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Scout.Common14.Aws;
using Scout.Common14.BEST;
using Xunit;

namespace Scout.Tests
{
    /// <summary>
    /// BEST day files read through the stand-in Access ODBC driver (stubs/best-odbc.sh), uploaded to
    /// the S3 stand-in. ApiClient keeps its cursors in one machine-wide folder, so these run one by one.
    /// </summary>
    public class BestTests
    {
        /// <summary>
        /// The tests expect ApiClient's cursors under the common application-data folder, and every
        /// test deletes this folder first.
        /// </summary>
        static readonly DirectoryInfo Cursors = new DirectoryInfo(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "RESTOCK", "POSAdapter", "BEST"));

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TicksUploadEachInvoiceOnceAndThenInvoicesAddedToTheNewestDay(bool recordIds)
        {
            // DirectoryInfo caches Exists, and this static instance outlives each test. Without
            // Refresh, a folder created by an earlier test could be seen as absent and never
            // deleted.
            Cursors.Refresh();
            if (Cursors.Exists) Cursors.Delete(true);
            // A new folder for each run, so day files from other runs never mix in.
            var best = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "best-" + Guid.NewGuid().ToString("N")));
            var z = Directory.CreateDirectory(Path.Combine(best.FullName, "Restaurant", "Z"));
            // day1 is two days before today at 11:00 and day2 is the day after it, so both lie in
            // the past and day2's file is the newest.
            var day1 = DateTime.Today.AddDays(-2).AddHours(11);
            var day2 = day1.AddDays(1);
            // With recordIds, each row begins with an ID column to match the extra ID header. For
            // example, Row(1, 101, day1, "Café") gives "1\t101\t<date>\tCafé\n", or
            // "101\t<date>\tCafé\n" without IDs.
            string Row(int id, int invoice, DateTime date, string item) =>
                (recordIds ? id + "\t" : "") + invoice + "\t" + date.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + item + "\n";
            var head = "[Day]\n" + (recordIds ? "ID\t" : "") + "NoFacture\tDate\tItem\n";
            // These sections follow the [Day] rows; the Customer and ServiceNo sections are
            // written only in the ID variant.
            var tail = "[Interets]\nID\n[Paiement]\nID\n" + (recordIds ? "[Customer]\nID\n[ServiceNo]\nID\n" : "");
            // Day 1 holds invoice 101 over two rows and invoice 102 over one, so three rows make
            // two invoices.
            File.WriteAllText(Path.Combine(z.FullName, day1.ToString("yyyyMMdd") + ".mdb"),
                head + Row(1, 101, day1, "Café") + Row(2, 101, day1.AddMinutes(1), "Tarte") + Row(3, 102, day1.AddHours(1), "Thé") + tail);
            var newest = Path.Combine(z.FullName, day2.ToString("yyyyMMdd") + ".mdb");
            var rows2 = Row(1, 201, day2, "Soupe") + Row(2, 201, day2.AddMinutes(5), "Pain");
            File.WriteAllText(newest, head + rows2 + tail);

            using (var context = new AwsContext(Guid.NewGuid(), S3StandIn.AwsConfig))
            using (var workspace = new AwsWorkspace(Guid.NewGuid(), context))
            {
                var client = new ApiClient(Helper.FindZDirectory(Helper.FindBackOfficeDirectory(best.FullName)));
                Func<string[]> invoices = () => context.AwsHelper.S3Client
                    .ListObjectsV2(new ListObjectsV2Request { BucketName = S3StandIn.Bucket, Prefix = workspace.PathOf("artefact/") }).S3Objects
                    .Select(x => x.Key).ToArray();
                // Takes the digits after the dash in a slash-led "number-number." segment; a key
                // containing "/5-101.abc." yields "101".
                Func<string, string> noFacture = key => Regex.Match(key, @"/\d+-(\d+)\.\w+\.").Groups[1].Value;

                // The test expects 1 from the first tick and 60 from the next, by which time
                // invoices from both days are uploaded.
                Assert.Equal(1, client.Tick(context, workspace));
                Assert.Equal(60, client.Tick(context, workspace));
                var keys = invoices();
                Assert.Equal(new[] { "101", "102", "201" }, keys.Select(noFacture).OrderBy(x => x));
                // Every key must end with the context id followed by the .best-invoice.artefact
                // suffix.
                Assert.All(keys, x => Assert.EndsWith("." + context.Id + ".best-invoice.artefact", x));

                var key = keys.Single(x => noFacture(x) == "101");
                // The artefact is a zip whose first entry is a JSON array of the invoice's rows;
                // invoice 101 must hold exactly its two items, in row order.
                using (var zip = new ZipInputStream(context.AwsHelper.S3Client.GetObject(S3StandIn.Bucket, key).ResponseStream))
                {
                    zip.GetNextEntry();
                    Assert.Equal(new[] { "Café", "Tarte" }, JArray.Parse(new StreamReader(zip).ReadToEnd()).Select(x => (string)x["Item"]));
                }

                // Adds invoice 202 to the newest day's file in place and keeps the same tail
                // sections.
                File.WriteAllText(newest, File.ReadAllText(newest).Replace(rows2, rows2 + Row(3, 202, day2.AddHours(1), "Vin")));
                Assert.Equal(60, client.Tick(context, workspace));
                // Only 202 is new after this tick, so invoices already uploaded are not sent
                // again.
                Assert.Equal(new[] { "202" }, invoices().Except(keys).Select(noFacture));
            }
            best.Delete(true);
        }

        [Fact]
        public void WorkerFindsBestAndUploadsItsInvoices()
        {
            Cursors.Refresh();
            if (Cursors.Exists) Cursors.Delete(true);
            var best = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "best-" + Guid.NewGuid().ToString("N")));
            var z = Directory.CreateDirectory(Path.Combine(best.FullName, "Restaurant", "Z"));
            var day = DateTime.Today.AddDays(-1).AddHours(11);
            // This day file has no ID column and only two trailing sections, and holds invoices
            // 301 and 302 with one row each.
            File.WriteAllText(Path.Combine(z.FullName, day.ToString("yyyyMMdd") + ".mdb"),
                "[Day]\nNoFacture\tDate\n301\t" + day.ToString("yyyy-MM-dd HH:mm:ss") + "\n302\t" + day.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss") + "\n[Interets]\nID\n[Paiement]\nID\n");
            // Points the worker at the temp install; the finally block clears it so later tests in
            // this process do not see it.
            System.Environment.SetEnvironmentVariable("RESTOCK_BEST_PATH", best.FullName);
            try
            {
                var context = Guid.NewGuid();
                var worker = WorkerTests.StartWorker(context);
                // Two artefacts under the context mean both invoices were uploaded; WaitFor polls
                // until then.
                WorkerTests.WaitFor(() => WorkerTests.Keys("context/" + context + "/").Count(x => x.EndsWith(".best-invoice.artefact")) == 2);
                Assert.Contains(WorkerTests.Keys("context/" + context + "/"), x => x.EndsWith("/pos.json"));
                // The context of the running worker must name the detected POS as BEST.
                Assert.Equal("BEST", worker.JobWorker.Context.POS.Name);
            }
            finally
            {
                WorkerTests.StopWorkers();
                System.Environment.SetEnvironmentVariable("RESTOCK_BEST_PATH", null);
                best.Delete(true);
            }
        }
    }
}
