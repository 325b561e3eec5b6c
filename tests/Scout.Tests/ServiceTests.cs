/*
 * Runs the service program under mono-service and the installers under installutil. Each test uses
 * a temporary folder that mirrors the build output and holds the worker under the name
 * scout-test-worker.exe. Workers are found and killed by that name, so only these tests' workers
 * are touched. The tests check that the service starts a worker only when none runs and honours
 * the active setting, that a restart asked by the app replaces the worker, and that installing
 * each program stops its running copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Scout.Common14;
using Scout.Service14;
using Xunit;

namespace Scout.Tests
{
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The programs run as the README starts them.
        /// </summary>
        public ServiceTests()
        {
            // MONO_IOMAP=all has mono map Windows-style paths, with backslashes or differing case,
            // and child processes started during the test inherit it.
            System.Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
        }

        public void Dispose()
        {
            System.Environment.SetEnvironmentVariable("MONO_IOMAP", null);
        }

        /// <summary>
        /// The worker's name in these tests, so that only their own workers are stopped.
        /// </summary>
        const string Worker = "scout-test-worker.exe";

        /// <summary>
        /// A folder with the built programs, the worker under the tests' name and the service's settings.
        /// </summary>
        static string ServiceFolder(string settings)
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var folder = Win32Helper.GetTempDirectory("service").FullName;
            // cp -as recreates the build tree as symbolic links to the built files.
            Process.Start("cp", "-as \"" + bin + "/.\" \"" + folder + "\"").WaitForExit();
            // The config is a link into the build folder, so it is deleted first; writing through
            // the link would change the build output's own file.
            File.Delete(Path.Combine(folder, "Scout.Service14.exe.config"));
            // The application key names the worker file, and settings is spliced in as raw
            // appSettings XML.
            File.WriteAllText(Path.Combine(folder, "Scout.Service14.exe.config"), "<configuration><appSettings><add key=\"application\" value=\"" + Worker + "\"/>" + settings + "</appSettings></configuration>");
            // A real copy under its own name, so its processes can be told apart from any other
            // running worker.
            File.Copy(Path.Combine(bin, "restock.posadapter.worker9.exe"), Path.Combine(folder, Worker));
            return folder;
        }

        static Process[] Workers()
        {
            return Win32Helper.AllProcessesWithExecutableName(new[] { Worker }).ToArray();
        }

        static void CleanUp(string folder)
        {
            Win32Helper.KillAllProcessesByExecutableName(Worker, true);
            Directory.Delete(folder, true);
        }

        static Process StartService(string folder)
        {
            // --no-daemon keeps the service in the foreground, so the returned Process is the
            // service itself; -l and -d put its lock file and working folder inside the test
            // folder.
            return Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:\"" + folder + "/service.lock\" -d:\"" + folder + "\" Scout.Service14.exe") { UseShellExecute = false });
        }

        [Fact]
        public void ServiceStartsTheWorkerAndStartsItAgainOnlyWhenItIsNotRunning()
        {
            var folder = ServiceFolder("<add key=\"period\" value=\"00:00:01\"/>");
            var service = StartService(folder);
            try
            {
                WorkerTests.WaitFor(() => Workers().Length == 1, 10);
                var first = Workers()[0];
                // 2.5 s spans more than two 1 s periods, so a second worker started beside the
                // running one would show up in the next check.
                Thread.Sleep(2500);
                WorkerTests.WaitFor(() => Workers().Select(x => x.Id).SequenceEqual(new[] { first.Id }), 5);

                first.Kill();
                WorkerTests.WaitFor(() => { var now = Workers(); return now.Length == 1 && now[0].Id != first.Id; }, 10);
                var second = Workers()[0];

                // kill sends SIGTERM instead of a hard kill; the worker is expected to outlive the
                // service.
                Process.Start("kill", service.Id.ToString()).WaitForExit();
                Assert.True(service.WaitForExit(10000));
                Assert.Contains(Workers(), x => x.Id == second.Id);
            }
            finally
            {
                if (!service.HasExited)
                    service.Kill();
                CleanUp(folder);
            }
        }

        [Fact]
        public void InactiveServiceStartsNoWorker()
        {
            var folder = ServiceFolder("<add key=\"active\" value=\"false\"/><add key=\"period\" value=\"00:00:01\"/>");
            var service = StartService(folder);
            try
            {
                // Four seconds cover about four periods in which an active service would have
                // launched a worker.
                Thread.Sleep(4000);
                Assert.False(service.HasExited);
                Assert.Empty(Workers());
            }
            finally
            {
                service.Kill();
                CleanUp(folder);
            }
        }

        /// <summary>
        /// The service's launcher, in a domain of its own with the service's folder and settings.
        /// </summary>
        public class Launcher : MarshalByRefObject
        {
            /// <summary>
            /// Deriving from MarshalByRefObject makes CreateInstanceAndUnwrap return a proxy, so
            /// Launch runs inside the other domain.
            /// </summary>
            WorkerLauncher WorkerLauncher = new WorkerLauncher();
            public void Launch() { WorkerLauncher.Launch(); }
        }

        [Fact]
        public void RestartAskedByTheAppKillsTheWorkerAndStartsAFreshOne()
        {
            var folder = ServiceFolder("");
            App14.App app = null;
            // The domain's base folder and config file are the test folder's, so code there sees
            // the service's settings instead of the test runner's.
            var domain = AppDomain.CreateDomain("service", null, new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "Scout.Service14.exe.config") });
            try
            {
                var launcher = (Launcher)domain.CreateInstanceAndUnwrap(typeof(Launcher).Assembly.FullName, typeof(Launcher).FullName);
                launcher.Launch();
                WorkerTests.WaitFor(() => Workers().Length == 1, 10);
                var first = Workers()[0];

                // The tray app asks, through its pipe to the service.
                app = IpcTests.StartApp();
                app.RestartWorker();
                // The first worker must vanish before one replacement is awaited; the check after
                // 2 s shows the new worker was not killed in turn.
                WorkerTests.WaitFor(() => !Workers().Any(x => x.Id == first.Id), 20);
                WorkerTests.WaitFor(() => Workers().Length == 1, 10);
                var second = Workers()[0];
                Thread.Sleep(2000);
                Assert.Contains(Workers(), x => x.Id == second.Id);
            }
            finally
            {
                if (app != null)
                    IpcTests.ExitApp(app);
                AppDomain.Unload(domain);
                CleanUp(folder);
            }
        }

        static string InstallUtil(string folder, string program)
        {
            var start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe " + program) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                // stdout is read to the end, then stderr, and both are returned together so the
                // assertions can search either.
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void InstallingTheWorkerStopsItsRunningCopy()
        {
            var folder = ServiceFolder("");
            var running = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, Worker) + "\"") { UseShellExecute = false });
            try
            {
                WorkerTests.WaitFor(() => Workers().Length == 1, 10);
                var output = InstallUtil(folder, Worker);
                Assert.DoesNotContain("Can not create installer", output);
                // The running worker has to exit within five seconds after the install finishes.
                Assert.True(running.WaitForExit(5000));
            }
            finally
            {
                CleanUp(folder);
            }
        }

        [Fact]
        public void InstallingTheAppStopsItsRunningCopyAndStartsItAfterCommit()
        {
            var folder = ServiceFolder("");
            Func<Process[]> apps = () => Win32Helper.AllProcessesWithExecutableName(new[] { "Scout.App14.exe" }).ToArray();
            var running = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Scout.App14.exe") + "\"") { UseShellExecute = false });
            try
            {
                WorkerTests.WaitFor(() => apps().Length == 1, 10);
                // Not read through a pipe: the app started after commit would hold it open.
                Assert.True(Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe Scout.App14.exe") { WorkingDirectory = folder, UseShellExecute = false }).WaitForExit(30000));
                Assert.True(running.WaitForExit(5000));
                // A process with a different id shows that a new copy of the app started after the
                // commit.
                WorkerTests.WaitFor(() => apps().Any(x => x.Id != running.Id), 10);
            }
            finally
            {
                Win32Helper.KillAllProcessesByExecutableName("Scout.App14.exe", true);
                CleanUp(folder);
            }
        }

        [Fact]
        public void InstallingTheServiceCommitsWithoutAServiceManager()
        {
            var folder = ServiceFolder("");
            try
            {
                var output = InstallUtil(folder, "Scout.Service14.exe");
                Assert.DoesNotContain("Can not create installer", output);
                // OnCommitted in the output shows the commit step ran even without a service
                // manager.
                Assert.Contains("OnCommitted", output);
            }
            finally
            {
                CleanUp(folder);
            }
        }
    }
}
