/*
 * Runs the worker executable under mono as separate processes against a back-office folder built
 * under a temp root. The tests check detection, adaptation of the ini files, uploads of archives
 * and breadcrumbs, and behaviour across restarts. The constructor writes the worker's config file
 * with a new context and the S3 settings. Any earlier file is kept and restored in Dispose, which
 * also kills the workers and deletes the root. Each worker's stderr lines are gathered in trace.
 * Tests wait for job names to appear there, or for keys to appear in S3 through WorkerTests.Keys,
 * rather than sleeping for fixed times.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Xunit;
using static Scout.Tests.WorkerTests;

namespace Scout.Tests
{
    /// <summary>
    /// Runs the worker as its own process (so its RESTOCK_MAITRED_BOINI_FILE reaches no other worker)
    /// against a fake MaitreD install, paired with a new context through the config file.
    /// </summary>
    public class MaitreDTests : IDisposable
    {
        /// <summary>
        /// The test overwrites the file at this path and restores it afterwards.
        /// </summary>
        static readonly string ConfigFile = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"RESTOCK\POSAdapter", "restock.posadapter.worker9.cfg");
        /// <summary>
        /// The folder the tests expect the worker to write into bo.ini as PathBoFloorInterface when
        /// it adapts the install.
        /// </summary>
        static readonly string FloorInterface = Common14.MaitreD.Environment.FriendlyFloorInterfaceDirectory.FullName;

        /// <summary>
        /// Field initializers run before the constructor body overwrites the file. The field is
        /// null when there was no file, and Dispose then deletes the file instead of restoring it.
        /// </summary>
        readonly byte[] savedConfig = File.Exists(ConfigFile) ? File.ReadAllBytes(ConfigFile) : null;
        readonly Guid context = Guid.NewGuid();
        readonly string root = Path.Combine(Path.GetTempPath(), "maitred-" + Guid.NewGuid());
        readonly List<Process> workers = new List<Process>();
        /// <summary>
        /// Filled from stderr on another thread, so every read and write locks it.
        /// </summary>
        readonly List<string> trace = new List<string>();

        string BoIni => Path.Combine(root, "bo.ini");
        string TableManagement => Path.Combine(root, "Data", "TableManagement.ini");
        string Archive(string name) => Path.Combine(root, "Data", "ARCHIVE", name);

        public MaitreDTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllText(ConfigFile, JsonConvert.SerializeObject(new { Context = new { Id = context }, Aws = S3StandIn.AwsConfig }));
        }

        public void Dispose()
        {
            // Workers are killed first, so none keeps running against the config or root that are
            // then restored and deleted.
            workers.ForEach(Stop);
            if (savedConfig != null)
                File.WriteAllBytes(ConfigFile, savedConfig);
            else
                File.Delete(ConfigFile);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// bo.ini, Program/bosrv.exe (stubs/maitred/bosrv.cs), Data/ARCHIVE, Data/TableManagement.ini
        /// and the floor-interface folder bo.ini names.
        /// </summary>
        void Install(string tableManagementInterface, bool version6 = false)
        {
            Directory.CreateDirectory(Path.Combine(root, "Program"));
            Directory.CreateDirectory(Path.Combine(root, "Data", "ARCHIVE"));
            Directory.CreateDirectory(Path.Combine(root, "FloorInterface"));
            // Paths are root plus a forward-slash suffix; for example, root /tmp/maitred-x gives
            // PathData=/tmp/maitred-x/Data, the form a later test edits into /Data2.
            File.WriteAllText(BoIni, string.Format("[Path]\r\nPathProgram={0}/Program\r\nPathData={0}/Data\r\nPathBoFloorInterface={0}/FloorInterface\r\n", root));
            // Each test supplies the value: "0" in most tests, "1" in the courtesy-folder test.
            File.WriteAllText(TableManagement, "[General]\r\nInterface=" + tableManagementInterface + "\r\n");
            // Compiles bosrv.exe from its C# source with mcs; defining V6 gives the build that the
            // version-6 test expects to be rejected.
            var mcs = Process.Start(new ProcessStartInfo("mcs", (version6 ? "-define:V6 " : "") + "-out:" + Path.Combine(root, "Program", "bosrv.exe") + " " + Path.Combine(S3StandIn.Root, "stubs", "maitred", "bosrv.cs")) { UseShellExecute = false });
            mcs.WaitForExit();
            // A compile failure stops the test here rather than in a later wait.
            Assert.Equal(0, mcs.ExitCode);
        }

        Process StartWorker()
        {
            // The worker executable is expected beside the test assembly; stderr is redirected so
            // it can feed trace.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "restock.posadapter.worker9.exe") + "\"") { UseShellExecute = false, RedirectStandardError = true };
            start.EnvironmentVariables["RESTOCK_MAITRED_BOINI_FILE"] = BoIni;
            // Sets the worker's tick to 100 ms so the waits finish quickly.
            start.EnvironmentVariables["RESTOCK_TICK_MS"] = "100";
            var worker = Process.Start(start);
            // The worker traces each job it runs to stderr.
            worker.ErrorDataReceived += (s, e) => { lock (trace) trace.Add(e.Data?.Trim()); };
            // Reading starts only after the handler is attached, so no line is missed.
            worker.BeginErrorReadLine();
            workers.Add(worker);
            return worker;
        }

        static void Stop(Process worker)
        {
            // Kills the process only if it is still running, then waits, so the process is gone
            // before its files are touched.
            if (!worker.HasExited)
                worker.Kill();
            worker.WaitForExit();
        }

        bool Ran(string job)
        {
            // A job counts as run when a trace line ends with a space followed by its name, such
            // as "... POS__Compatible".
            lock (trace) return trace.Any(x => x != null && x.EndsWith(" " + job));
        }

        /// <summary>
        /// Waits until the scouts and the two ini watchers are started (the tick after their start).
        /// </summary>
        Process StartScouting()
        {
            var worker = StartWorker();
            // Skips lines up to the scout start line, then waits for a tick line after it, so at
            // least one tick has run after the scouts started.
            WaitFor(() => { lock (trace) return trace.SkipWhile(x => x == null || !x.EndsWith(" MaitreD_Scout__Start")).Any(x => x != null && x.EndsWith(" MaitreD_Scout__Tick")); });
            return worker;
        }

        string[] Uploads(string file, string ending) => Keys("context/" + context + "/").Where(x => x.Contains("/" + file + ".") && x.EndsWith("." + ending)).ToArray();

        [Fact]
        public void MaitreD7IsDetectedAndItsFloorInterfaceAdapted()
        {
            Install("0");
            StartScouting();

            // Scouting has started, so the compatibility job has already been traced.
            Assert.True(Ran("POS__Compatible"));
            var keys = Keys("context/" + context + "/workspace/");
            Assert.Contains(keys, x => x.EndsWith("/pos.json"));
            Assert.Contains(keys, x => x.EndsWith("/environment_afterscoutsadaptation.json"));
            // After adaptation, bo.ini must point at FloorInterface, and TableManagement.ini must
            // set interface 1 with the generic XML name; the spacing around = is what the test
            // expects.
            Assert.Contains("PathBoFloorInterface = " + FloorInterface, File.ReadAllText(BoIni));
            Assert.Contains("Interface = 1", File.ReadAllText(TableManagement));
            Assert.Contains("InterfaceName = Xml Générique", File.ReadAllText(TableManagement));

            // A scout given no environment records that it did not adapt.
            var scout = new Worker14.Scouting.MaitreD.BreadcrumbScout(new Worker14.Scouting.ScoutConfig(), () => { }, null, null);
            scout.Adapt(null, null, null);
            Assert.False(scout.AdaptationResume.Adapted);
        }

        [Fact]
        public void MirrorTableChosenInTheAppIsKeptByTheWorkerAndCleared()
        {
            Install("0");
            // Only a path; the test does not create this folder.
            var mirror = Path.Combine(root, "mirror");
            var app = IpcTests.StartApp();
            try
            {
                // What the folder dialog of the window leaves; the worker reads it as it starts.
                app.WorkerMirrorTableRequest = new Common14.WorkerMirrorTableRequest { Path = mirror };
                // The request is set before the worker starts, so the worker finds it on startup.
                var worker = StartScouting();
                // The App must report the mirror as available and equal to the chosen path, and
                // then show it in txtMirrorTable.
                WaitFor(() => app.WorkerInfo.MirrorTableAvailable == true && app.WorkerInfo.MirrorTable == mirror, 20);
                WaitFor(() => IpcTests.Shown(app, "txtMirrorTable") == mirror, 10);

                app.MainForm.Invoke((Action)(() => ((System.Windows.Forms.Button)app.MainForm.Controls["btnMirrorTableClear"]).PerformClick()));
                // Clicking clear must make the App send a RestartWorker_ message.
                Assert.StartsWith("RestartWorker_", app.CoreMessage.Message);
                // As the service does on that message.
                Stop(worker);
                // Clearing the trace makes StartScouting wait for the new worker's lines instead
                // of the old ones.
                trace.Clear();
                StartScouting();
                // After the restart, mirroring is still available but no path is set.
                WaitFor(() => app.WorkerInfo.MirrorTableAvailable == true && app.WorkerInfo.MirrorTable == null, 20);
            }
            finally
            {
                // The App is exited even when the test fails, so the UI thread is free for the
                // next test.
                IpcTests.ExitApp(app);
            }
        }

        [Fact]
        public void MaitreD6IsIncompatible()
        {
            Install("0", version6: true);
            // StartWorker, not StartScouting, because the scouts are not expected to start on an
            // incompatible install.
            StartWorker();

            WaitFor(() => Ran("POS__Incompatible"));
            Assert.False(Ran("MaitreD_Scout_Start"));
        }

        [Fact]
        public void EachNewArchiveAndBreadcrumbIsUploadedOnceAcrossRestarts()
        {
            Install("0");
            // An empty file in ARCHIVE is enough to be uploaded.
            File.WriteAllText(Archive("20240101.zip"), "");
            var first = StartScouting();
            WaitFor(() => Uploads("20240101.zip", "maitred-archive.artefact").Any());
            // A breadcrumb written into the floor-interface folder after scouting has started.
            File.WriteAllText(Path.Combine(FloorInterface, "crumb.xml"), "<crumb/>");
            WaitFor(() => Uploads("crumb.xml", "maitred-fibreadcrumb.artefact").Any());
            Stop(first);
            using (var client = new Amazon.S3.AmazonS3Client("test", "test", Amazon.RegionEndpoint.USEast1))
            {
                // A breadcrumb downloaded back is the file that was uploaded.
                var crumb = new Common14.MaitreD.FIBreadcrumb.Artefact.S3Info(client, S3StandIn.Bucket, Uploads("crumb.xml", "maitred-fibreadcrumb.artefact").Single()).Download(client);
                Assert.Equal("<crumb/>", File.ReadAllText(crumb.File.FullName));
            }

            StartScouting();
            File.WriteAllText(Archive("20240102.zip"), "");
            WaitFor(() => Uploads("20240102.zip", "maitred-archive.artefact").Any());
            // The first archive was not uploaded again after the restart, and the breadcrumb file
            // is no longer in the floor-interface folder.
            Assert.Single(Uploads("20240101.zip", "maitred-archive.artefact"));
            Assert.False(File.Exists(Path.Combine(FloorInterface, "crumb.xml")));
        }

        [Fact]
        public void ArchiveRegistryLostLocallyIsRebuiltFromS3()
        {
            Install("0");
            File.WriteAllText(Archive("20240101.zip"), "");
            var first = StartScouting();
            WaitFor(() => Uploads("20240101.zip", "maitred-archive.artefact").Any());
            Stop(first);
            // The registry file is named by the SHA-256 of the scout's registry name and sits in
            // the registry folder under common application data.
            var registry = Path.Combine(Common14.Win32Helper.PathOf(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "RESTOCK", "POSAdapter", "registry"), Common14.Win32Helper.GetHashSha256("Scout.Worker14.Scouting.MaitreD.ArchiveScout-artefacts"));
            Assert.True(File.Exists(registry));
            // Deleting the file removes the local record of uploads; the worker must rebuild it
            // from S3, so the first archive is still not uploaded again.
            File.Delete(registry);

            StartScouting();
            File.WriteAllText(Archive("20240102.zip"), "");
            WaitFor(() => Uploads("20240102.zip", "maitred-archive.artefact").Any());
            Assert.Single(Uploads("20240101.zip", "maitred-archive.artefact"));
        }

        [Fact]
        public void ArchiveThatKeepsFailingBecomesATicket()
        {
            Install("0");
            // /proc files report a length of 0 and hold more, so uploading one fails every time.
            Process.Start("ln", "-s /proc/version " + Archive("20240103.zip")).WaitForExit();
            StartScouting();

            // Repeated failures must produce a ticket for that archive, and scouting must go on to
            // upload the next archive.
            WaitFor(() => Uploads("20240103.zip", "maitred-archive.ticket").Any());
            File.WriteAllText(Archive("20240104.zip"), "");
            WaitFor(() => Uploads("20240104.zip", "maitred-archive.artefact").Any());
            // The failing archive gets exactly one ticket, however many times it failed.
            Assert.Single(Uploads("20240103.zip", "maitred-archive.ticket"));
        }

        [Fact]
        public void CourtesyFolderKeepsItsBreadcrumbCopiesAcrossRestarts()
        {
            // With interface "1", the test expects breadcrumbs to be copied into
            // root/FloorInterface, the folder bo.ini named before adaptation.
            Install("1");
            var first = StartScouting();
            File.WriteAllText(Path.Combine(FloorInterface, "first.xml"), "<crumb/>");
            // A breadcrumb written to the adapted folder must show up as a copy in the original
            // folder.
            WaitFor(() => File.Exists(Path.Combine(root, "FloorInterface", "first.xml")));
            Stop(first);

            StartScouting();
            File.WriteAllText(Path.Combine(FloorInterface, "second.xml"), "<crumb/>");
            // After a restart, breadcrumbs must still be copied.
            WaitFor(() => File.Exists(Path.Combine(root, "FloorInterface", "second.xml")));
        }

        [Fact]
        public void WorkerTerminatesWhenBackOfficePathsChange()
        {
            Install("0");
            var worker = StartScouting();

            // A new section leaves the paths unchanged, so 1.5 s later the worker must still be
            // running.
            File.AppendAllText(BoIni, "[Other]\r\nKey=1\r\n");
            Thread.Sleep(1500);
            Assert.False(worker.HasExited);

            // Changing PathData to root/Data2 must make the worker terminate within 30 s and trace
            // Terminate_Start.
            File.WriteAllText(BoIni, File.ReadAllText(BoIni).Replace("/Data", "/Data2"));
            Assert.True(worker.WaitForExit(30000));
            Assert.True(Ran("Terminate_Start"));
        }
    }
}
