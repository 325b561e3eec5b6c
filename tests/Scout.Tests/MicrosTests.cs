/*
 * Checks the worker against a checks service run by stubs/simphony.py. It also covers the proxy
 * modes, where an emitter context gets its checks through a receiver context kept in another
 * bucket. Tests write a context's directives.json into S3, naming the service host and the proxy
 * mode, start workers through WorkerTests, and wait for .micros-check.artefact keys in the
 * workspace. The constructor and Dispose delete the machine-wide check cursors, so each test
 * starts without any. Dispose also stops the workers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon.S3;
using Amazon.S3.Model;
using Newtonsoft.Json;
using Scout.Worker14;
using Xunit;

namespace Scout.Tests
{
    public class MicrosTests : IDisposable
    {
        /// <summary>
        /// A second bucket that holds the proxy contexts, so their keys stay apart from those in
        /// the main bucket.
        /// </summary>
        const string ProxyBucket = "proxy-bucket.example";

        /// <summary>
        /// The Simphony stand-in (stubs/simphony.py) on a free port, answering from a checks file.
        /// </summary>
        class Simphony : IDisposable
        {
            /// <summary>
            /// The temp file the script reads checks from; Write replaces it.
            /// </summary>
            public readonly string ChecksFile = Path.GetTempFileName();
            public readonly string Url;
            readonly Process Process;

            public Simphony()
            {
                // Port 0 lets the script pick a free port; stderr is read in the background so the
                // process cannot block on a full pipe.
                Process = Process.Start(new ProcessStartInfo("python3", Path.Combine(S3StandIn.Root, "stubs", "simphony.py") + " 0 " + ChecksFile) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                Process.BeginErrorReadLine();
                // The script's first stdout line is its base URL, so the constructor blocks until
                // that line is printed.
                Url = Process.StandardOutput.ReadLine();
            }

            public void Write(params object[] checks)
            {
                // Writes a .new file and swaps it in with File.Replace, so the script never reads
                // a half-written file.
                File.WriteAllText(ChecksFile + ".new", JsonConvert.SerializeObject(checks));
                File.Replace(ChecksFile + ".new", ChecksFile, null);
            }

            public void Dispose()
            {
                Process.Kill();
                File.Delete(ChecksFile);
            }
        }

        static object Check(int number, int seq, DateTime open, DateTime? close)
        {
            // A null close time gives a null CheckCloseTime, which marks the check as still open;
            // times use the round-trip "o" format.
            return new { CheckNum = number, CheckSeq = seq, CheckOpenTime = open.ToString("o"), CheckCloseTime = close?.ToString("o") };
        }

        static AmazonS3Client Client()
        {
            var endpoint = S3StandIn.Endpoint;
            return new AmazonS3Client("test", "test", Amazon.RegionEndpoint.USEast1);
        }

        static void PutDirectives(string bucket, Guid context, object settings)
        {
            // Settings carries ServiceHost and, for proxies, ProxyMode and ProxyId.
            var directives = new { POS = new { Info = new { Name = "Oracle Hospitality Simphony", Version = "19.1" }, Settings = settings } };
            using (var client = Client())
                client.PutObject(new PutObjectRequest { BucketName = bucket, Key = "context/" + context + "/directives.json", ContentBody = JsonConvert.SerializeObject(directives) });
        }

        public MicrosTests()
        {
            ForgetCursors();
        }

        public void Dispose()
        {
            WorkerTests.StopWorkers();
            ForgetCursors();
        }

        static string[] Artefacts(Guid context)
        {
            // Counts only artefacts under the context's workspace.
            return WorkerTests.Keys("context/" + context + "/workspace/").Where(x => x.EndsWith(".micros-check.artefact")).ToArray();
        }

        /// <summary>
        /// Check cursors are kept on the machine for all Micros workers; each test starts and ends without them.
        /// </summary>
        static void ForgetCursors()
        {
            var folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "RESTOCK", "POSAdapter", "MICROS");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void WorkerOfASimphonyContextUploadsEachClosedCheck()
        {
            var now = DateTime.UtcNow;
            using (var simphony = new Simphony())
            {
                // Check 101 closed five minutes ago and check 102 is still open, so only 101 may
                // be uploaded.
                simphony.Write(Check(101, 1, now.AddMinutes(-30), now.AddMinutes(-5)), Check(102, 2, now.AddMinutes(-20), null));
                var context = Guid.NewGuid();
                PutDirectives(S3StandIn.Bucket, context, new { ServiceHost = simphony.Url });
                var worker = WorkerTests.StartWorker(context);

                WorkerTests.WaitFor(() => Artefacts(context).Length > 0);
                Assert.Equal("AdaptaterConnected", worker.JobWorker.CurrentJob.Status);
                // Single requires exactly one artefact, and its key must hold "101-1", the number
                // and sequence of the closed check.
                Assert.Contains("/101-1.", Artefacts(context).Single());
            }
        }

        [Fact]
        public void ReplyThatIsNoSoapChangesNoCursor()
        {
            // A host in front of the POS answers with a page of its own.
            var listener = new System.Net.HttpListener();
            // Binding a TcpListener to port 0 finds a free port, which is released again for
            // HttpListener.
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            var url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            var page = System.Text.Encoding.UTF8.GetBytes("<html>Busy</html>");
            // Answers every request with the same HTML page until the listener stops; the catch
            // absorbs the error from GetContext after Stop.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                while (listener.IsListening)
                    try { using (var response = listener.GetContext().Response) response.OutputStream.Write(page, 0, page.Length); }
                    catch (Exception) { }
            });
            try
            {
                var workspace = new Common14.Micros.Workspace();
                // Places an open cursor for check 301, sequence 1, in a workspace with no other
                // cursors.
                var open = new Common14.Micros.CheckCursor { CheckNumber = 301, CheckSeq = 1 };
                workspace.Cursors[open.Id] = open;
                var helper = new Common14.Micros.ApiHelper(url);
                // Both calls receive the HTML page; the cursor must stay open and no cursor may be
                // added.
                helper.RefreshOpenedCursors(workspace);
                helper.FetchNewChecks(workspace);
                Assert.True(open.Opened);
                Assert.Single(workspace.Cursors);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Keeps the lines traced while a test runs.
        /// </summary>
        class TraceLines : TraceListener
        {
            /// <summary>
            /// Lines arrive from worker threads, so every access is locked.
            /// </summary>
            public readonly List<string> Lines = new List<string>();
            /// <summary>
            /// Partial writes are ignored, so only whole lines are counted.
            /// </summary>
            public override void Write(string message) { }
            public override void WriteLine(string message) { lock (Lines) Lines.Add(message); }
            public int Count(string text) { lock (Lines) return Lines.Count(x => x != null && x.Contains(text)); }
        }

        [Fact]
        public void ReceiverTracesARequestThatFailsAndWaitsBeforeTheNextTry()
        {
            var proxy = Guid.NewGuid();
            // The receiver's requests to port 1 on loopback are expected to fail.
            PutDirectives(ProxyBucket, proxy, new { ServiceHost = "http://127.0.0.1:1/", ProxyMode = "receiver" });
            using (var client = Client())
                client.PutObject(new PutObjectRequest { BucketName = ProxyBucket, Key = "context/" + proxy + "/inbound/" + Guid.NewGuid() + ".microsrequest.json", ContentBody = "{" });
            var trace = new TraceLines();
            Trace.Listeners.Add(trace);
            try
            {
                WorkerTests.StartWorker(proxy, ProxyBucket);
                WorkerTests.WaitFor(() => trace.Count(" Micros_Scout_ProxyReceiver") >= 5);
                // After at least five receiver runs, each run but the last must be followed by a
                // sleep, which shows the receiver waits before trying again.
                Assert.True(trace.Count("Sleeping...") >= trace.Count(" Micros_Scout_ProxyReceiver") - 1);
                Assert.True(trace.Count("JsonReaderException") > 0);
            }
            finally
            {
                Trace.Listeners.Remove(trace);
            }
        }

        [Fact]
        public void EmitterGetsTheChecksThroughTheReceiverOfItsProxyContext()
        {
            var now = DateTime.UtcNow;
            using (var simphony = new Simphony())
            {
                simphony.Write(Check(201, 1, now.AddMinutes(-30), now.AddMinutes(-5)), Check(202, 2, now.AddMinutes(-20), null));
                var context = Guid.NewGuid();
                var proxy = Guid.NewGuid();
                // The receiver context in the proxy bucket talks to the service; the emitter in
                // the main bucket names it by ProxyId.
                PutDirectives(ProxyBucket, proxy, new { ServiceHost = simphony.Url, ProxyMode = "receiver" });
                PutDirectives(S3StandIn.Bucket, context, new { ServiceHost = simphony.Url, ProxyMode = "emitter", ProxyId = proxy });
                var receiver = WorkerTests.StartWorker(proxy, ProxyBucket);
                WorkerTests.StartWorker(context);

                // The checks are uploaded for the proxy context.
                WorkerTests.WaitFor(() => Artefacts(proxy).Length > 0);
                Assert.Contains("/201-1.", Artefacts(proxy).Single());

                // A check closed later comes with a next tick.
                simphony.Write(Check(201, 1, now.AddMinutes(-30), now.AddMinutes(-5)), Check(202, 2, now.AddMinutes(-20), now));
                // Check 202 is now closed, so a second artefact must appear under the proxy
                // context.
                WorkerTests.WaitFor(() => Artefacts(proxy).Length > 1);
                Assert.Contains(Artefacts(proxy), x => x.Contains("/202-2."));
                // Nothing may be uploaded under the emitter's own context.
                Assert.Empty(Artefacts(context));
                using (var client = Client())
                    Assert.NotEmpty(client.ListObjectsV2(new ListObjectsV2Request { BucketName = ProxyBucket, Prefix = "context/" + proxy + "/outbound/" }).S3Objects);
                // The receiver's current job status must show the proxied connection.
                Assert.Equal("AdaptaterConnectedProxy", receiver.JobWorker.CurrentJob.Status);
            }
        }
    }
}
