/*
 * Starts a worker executable next to the service and starts it again on demand. Launch opens a
 * client pipe backed by CoreMessage and a server pipe that serves a fresh UTC timestamp. It then
 * starts the worker at once and again on every timer tick. A "RestartWorker" message kills
 * processes by the worker's name and starts it anew. App settings are read on each use, except the
 * period, which is read only in Launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Configuration;
using System.IO.Pipes;
using System.Threading;
using Scout.Common14;
using Scout.Common14.IPC;
using Timer = System.Timers.Timer;

namespace Scout.Service14
{
    public class WorkerLauncher
    {
        private static readonly bool DefaultActive = true;
        private static readonly TimeSpan DefaultPeriod = new TimeSpan(0, 0, 5);
        private static readonly string DefaultWorkerExecutableName = "restock.posadapter.worker9.exe";

        private PipeClient<CoreMessage> CoreMessagePipe;
        private PipeServer<ServiceInfo> ServiceInfoPipe;
        private Timer Timer;
        /// <summary>
        /// Taken by the restart and by each start, so that a kill and a start never interleave.
        /// </summary>
        private readonly object StartLock = new object();

        public CoreMessage CoreMessage { get; set; }

        public ServiceInfo ServiceInfo
        {
            // Each read builds a new object, so every caller gets the current UTC time.
            get { return new ServiceInfo {Date = DateTime.UtcNow}; }
        }

        public bool Debug { get; set; }

        public void Launch()
        {
            CoreMessage = new CoreMessage();
            CoreMessagePipe = new PipeClient<CoreMessage>("restock.posadapter.dde18917-ad3b-4988-bb01-8d50e3ee5825",
                () => CoreMessage);
            CoreMessage.MessageChanged += OnCoreMessage;
            CoreMessagePipe.Start();

            ServiceInfoPipe = new PipeServer<ServiceInfo>("restock.posadapter.d0700c46-e6cf-4e7e-b880-0bc46579d41f",
                () => ServiceInfo);
            ServiceInfoPipe.Start();

            Start();

            // Later changes to the period setting don't change this interval. A zero or negative
            // period is rejected by Timer, and the default makes Start run every 5000 ms.
            Timer = new Timer {AutoReset = true, Enabled = true, Interval = Period.TotalMilliseconds};
            Timer.Elapsed += Start;
            Timer.Start();
        }

        private void OnCoreMessage(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                // Only the text before the first underscore is compared, so "RestartWorker_42"
                // triggers a restart but "RestartWorkerX" does not.
                message = message.Split('_')[0];
                if (message == "RestartWorker")
                {
                    string executableName = WorkerExecutable.Name;
                    // Under Debug the hosting-process name is targeted, so "worker.exe" becomes
                    // "worker.vshost.exe".
                    if (Debug && executableName.EndsWith(".exe"))
                    {
                        executableName = executableName.Substring(0, executableName.Length - ".exe".Length) +
                                         ".vshost.exe";
                    }

                    lock (StartLock)
                    {
                        Win32Helper.KillAllProcessesByExecutableName(executableName, true);
                        // Start takes StartLock again; Monitor locks are reentrant on the same
                        // thread, so the nested lock doesn't block.
                        Start();
                    }
                }
            }
        }

        private void Start(object source = null, System.Timers.ElapsedEventArgs e = null)
        {
            lock (StartLock)
            if (Active && WorkerExecutable.Exists)
            {
                var startInfo = new ProcessStartInfo {FileName = WorkerExecutable.FullName};
                // Disposing only releases the Process handle and leaves the child running; a null
                // result is skipped.
                Process.Start(startInfo)?.Dispose();
            }
        }

        private TimeSpan Period
        {
            get
            {
                TimeSpan time;
                // A missing or unparsable value falls back to five seconds, and "00:01:00" gives
                // one minute.
                if (TimeSpan.TryParse(ConfigurationManager.AppSettings["period"], out time))
                {
                    return time;
                }

                return DefaultPeriod;
            }
        }

        private bool Active
        {
            get
            {
                bool active;
                // Only "true" or "false" in any case parse; anything else, or a missing key, keeps
                // the worker active.
                if (Boolean.TryParse(ConfigurationManager.AppSettings["active"], out active))
                {
                    return active;
                }
                return DefaultActive;
            }
        }

        private string WorkerExecutableName
        {
            get
            {
                if (ConfigurationManager.AppSettings["application"] != null &&
                    !string.IsNullOrEmpty(ConfigurationManager.AppSettings["application"]))
                {
                    return ConfigurationManager.AppSettings["application"];
                }

                return DefaultWorkerExecutableName;
            }
        }

        private FileInfo WorkerExecutable
        {
            get
            {
                var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // The name is resolved against the application base directory, and Path.Combine
                // returns an already rooted configured name unchanged.
                return new FileInfo(Path.Combine(directory.FullName, WorkerExecutableName));
            }
        }
    }
}
