/*
 * Runs end-to-end checks of the worker's point-of-sale handling. Some tests launch the built
 * worker program as a child process with a config file written for it. Others start a Worker in
 * this process through WorkerTests.StartWorker. Small C# stub programs are compiled with mcs and
 * run under mono in temporary folders, so the worker finds a running back office beside a
 * spcwin.ini. Uploads are checked by listing bucket keys under the context's workspace prefix, and
 * finally blocks remove the processes, folders and files each test creates.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Scout.Common14;
using Scout.Worker14.Jobs;
using Xunit;
using static Scout.Tests.WorkerTests;

namespace Scout.Tests
{
    public class POSitouchVeloceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates an instance for every test and disposes it afterwards, so in-process
        /// workers started by one test are stopped before the next test begins.
        /// </summary>
        public void Dispose()
        {
            StopWorkers();
        }

        static readonly string Data = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"RESTOCK\POSAdapter");
        static readonly string DefaultInbound = Scout.Common14.POSitouch.Constants.DefaultInboundDirectory.FullName;

        static void Build(string source, string exe)
        {
            // The redirected output is read to the end before WaitForExit, so mcs cannot block on
            // a full pipe.
            var mcs = Process.Start(new ProcessStartInfo("mcs", "-out:\"" + exe + "\" \"" + Path.Combine(S3StandIn.Root, "stubs", source) + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            mcs.StandardOutput.ReadToEnd();
            mcs.WaitForExit();
        }

        /// <summary>
        /// Builds a stand-in into the folder and runs it there, as the back office would run.
        /// </summary>
        static Process StartStandIn(string source, string folder, string name)
        {
            Directory.CreateDirectory(folder);
            Build(source, Path.Combine(folder, name));
            // The working directory is the folder, so the stub runs beside whatever spcwin.ini the
            // test has written there.
            return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, name) + "\"") { WorkingDirectory = folder, UseShellExecute = false });
        }

        static void Stop(Process process, string folder)
        {
            // The process is killed and awaited before the recursive delete, because its
            // executable lies inside the folder being removed.
            process.Kill();
            process.WaitForExit();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Runs the worker program, paired with a new context, its inbound folder being the default
        /// one named by RESTOCK_POSITOUCH_XML; the variable is the child's own, so no other worker sees it.
        /// </summary>
        static void RunWorkerProgram(string scout, string check, Action<Guid> test)
        {
            var context = Guid.NewGuid();
            var cfg = Path.Combine(Data, "restock.posadapter.worker9.cfg");
            Directory.CreateDirectory(Data);
            Directory.CreateDirectory(DefaultInbound);
            // The existing config is kept byte for byte so the finally block can restore it; null
            // means there was none, and the file is deleted instead.
            var before = File.Exists(cfg) ? File.ReadAllBytes(cfg) : null;
            // scout is spliced in raw, so it must be empty or a JSON member ending in a comma:
            // with "\"Scout\":{\"deleteAfter\":false}," the file reads
            // {"Scout":{"deleteAfter":false},"Context":{"Id":"..."},"Aws":{...}}.
            File.WriteAllText(cfg, "{" + scout + "\"Context\":{\"Id\":\"" + context + "\"},\"Aws\":" + JsonConvert.SerializeObject(S3StandIn.AwsConfig) + "}");
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "restock.posadapter.worker9.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["RESTOCK_POSITOUCH_XML"] = DefaultInbound;
            start.EnvironmentVariables["RESTOCK_TICK_MS"] = "100";
            var worker = Process.Start(start);
            // Both streams are drained asynchronously by handlers that discard the lines, so the
            // worker never blocks writing to a full pipe.
            worker.OutputDataReceived += (s, e) => { };
            worker.ErrorDataReceived += (s, e) => { };
            worker.BeginOutputReadLine();
            worker.BeginErrorReadLine();
            try
            {
                test(context);
            }
            finally
            {
                // Kill is called only while the worker still runs, and WaitForExit makes sure it
                // is gone before the check file and config are touched.
                if (!worker.HasExited)
                    worker.Kill();
                worker.WaitForExit();
                File.Delete(check);
                if (before == null)
                    File.Delete(cfg);
                else
                    File.WriteAllBytes(cfg, before);
            }
        }

        static string[] Artefacts(Guid context, string check)
        {
            // Keeps workspace keys that contain the check's file name followed by a dot and end in
            // the artefact suffix. For check-1.xml,
            // context/c/workspace/a/check-1.xml.positouch-check.artefact matches, while a key for
            // check-12.xml does not.
            return Keys("context/" + context + "/workspace/").Where(x => x.Contains("/" + Path.GetFileName(check) + ".") && x.EndsWith(".positouch-check.artefact")).ToArray();
        }

        [Fact]
        public void ChecksDroppedInTheDefaultInboundFolderAreUploadedThenDeleted()
        {
            var first = Path.Combine(DefaultInbound, "check-" + Guid.NewGuid() + ".xml");
            var second = Path.Combine(DefaultInbound, "check-" + Guid.NewGuid() + ".xml");
            // Only the second file is handed over for cleanup; the first must already be gone,
            // because the test waits for the worker to remove it.
            RunWorkerProgram("", second, context =>
            {
                File.WriteAllText(first, "<Check Number=\"1\"/>");
                WaitFor(() => !File.Exists(first));
                File.WriteAllText(second, "<Check Number=\"2\"/>");
                WaitFor(() => !File.Exists(second));
                Assert.Single(Artefacts(context, first));
                Assert.Single(Artefacts(context, second));
            });
        }

        [Fact]
        public void CheckKeptInTheInboundFolderIsUploadedOnce()
        {
            var check = Path.Combine(DefaultInbound, "check-" + Guid.NewGuid() + ".xml");
            // A running back office whose virtual path ends with a separator.
            var backOffice = Path.Combine(Path.GetTempPath(), "positouch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(backOffice);
            File.WriteAllText(Path.Combine(backOffice, "spcwin.ini"), "[VIRTUAL]\r\nVirtualPath00=c:\\spcwin\\data;\r\n");
            var posiw = StartStandIn("positouch/posiw.cs", backOffice, "posiw.exe");
            try
            {
                // With deleteAfter false, the check file is expected to stay in the folder, as the
                // last assertion checks.
                RunWorkerProgram("\"Scout\":{\"deleteAfter\":false},", check, context =>
                {
                    File.WriteAllText(check, "<Check Number=\"3\"/>");
                    WaitFor(() => Artefacts(context, check).Any());
                    // Three seconds is about thirty 100 ms ticks, long enough for a second upload
                    // of the unchanged file to appear if one were made.
                    Thread.Sleep(3000);
                    Assert.Single(Artefacts(context, check));
                    Assert.True(File.Exists(check));
                });
            }
            finally
            {
                Stop(posiw, backOffice);
            }
        }

        [Fact]
        public void POSitouchWithoutAnInboundPathShowsGuidelinesUntilItsVirtualPathsChange()
        {
            var backOffice = Path.Combine(Path.GetTempPath(), "positouch-" + Guid.NewGuid().ToString("N"));
            var ini = Path.Combine(backOffice, "spcwin.ini");
            Directory.CreateDirectory(backOffice);
            File.WriteAllText(ini, "[VIRTUAL]\r\nVirtualPath00=c:\\spcwin\\data\r\n");
            // The same stub is also compiled as spcwin.exe in the back-office folder, but it is
            // never started.
            Build("positouch/posiw.cs", Path.Combine(backOffice, "spcwin.exe"));
            var posiw = StartStandIn("positouch/posiw.cs", backOffice, "posiw.exe");
            try
            {
                var worker = StartWorker(Guid.NewGuid());
                WaitFor(() => worker.JobWorker.CurrentJob is POSitouch_Guidelines__Tick);
                Assert.Equal("POSitouchGuidelines", worker.JobWorker.CurrentJob.Status);

                // This appended section leaves the virtual paths as they were, so the status must
                // not change; 1.5 s gives about fifteen ticks.
                File.AppendAllText(ini, "[Printers]\r\nPrinter00=kitchen\r\n");
                Thread.Sleep(1500);
                Assert.Equal("POSitouchGuidelines", worker.JobWorker.CurrentJob.Status);

                // Adding VirtualPath01 changes the virtual paths, after which the job chain is
                // expected to reach End.
                File.WriteAllText(ini, "[VIRTUAL]\r\nVirtualPath00=c:\\spcwin\\data\r\nVirtualPath01=c:\\restock\r\n");
                WaitFor(() => worker.JobWorker.CurrentJob is End);
            }
            finally
            {
                Stop(posiw, backOffice);
            }
        }

        [Fact]
        public void RunningVeloceBackOfficeIsReportedAndShowsGuidelines()
        {
            var folder = Path.Combine(Path.GetTempPath(), "veloce-" + Guid.NewGuid().ToString("N"));
            var velsrv = StartStandIn("veloce/velsrv.cs", folder, "velsrv.exe");
            try
            {
                var worker = StartWorker(Guid.NewGuid());
                WaitFor(() => worker.JobWorker.CurrentJob?.Status == "VeloceGuidelines");
                Assert.Equal(UserStatus.VeloceGuidelines, worker.JobWorker.CurrentJob.MetaStatus);
                var pos = worker.JobWorker.Context.AwsWorkspace.AwsHelper.S3_Download<POSInfo>("pos.json");
                Assert.Equal("Veloce", pos.Name);
                Assert.Equal("12.0.0.0", pos.Version);
            }
            finally
            {
                Stop(velsrv, folder);
            }
        }
    }
}
