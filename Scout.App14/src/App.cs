using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Scout.Common14;
using Scout.Common14.IPC;

namespace Scout.App14
{
    /// <summary>
    /// The tray app's state and actions. WorkerInfo is one long-lived object that is filled in
    /// place with what the worker reports. The two requests stay null until the user makes one;
    /// they and CoreMessage are what the worker and the service are given. The app holds one end
    /// of each pipe: it reads the worker's and the service's news and the message a second launch
    /// sends, and serves its requests.
    /// </summary>
    public class App
    {
        public AppConfig AppConfig { get; private set; }

        public WorkerInfo WorkerInfo { get; private set; }

        public WorkerContextRequest WorkerContextRequest { get; set; }

        public WorkerMirrorTableRequest WorkerMirrorTableRequest { get; set; }

        public CoreMessage CoreMessage { get; private set; }

        public ServiceInfo ServiceInfo { get; private set; }

        private readonly CoreMessage SecondLaunchMessage = new CoreMessage();

        private PipeClient<WorkerInfo> WorkerInfoPipe;
        private PipeClient<ServiceInfo> ServiceInfoPipe;
        private PipeClient<CoreMessage> SecondLaunchPipe;
        private PipeServer<WorkerContextRequest> WorkerContextRequestPipe;
        private PipeServer<WorkerMirrorTableRequest> WorkerMirrorTableRequestPipe;
        private PipeServer<CoreMessage> CoreMessagePipe;

        public Tray Tray { get; private set; }

        public MainForm MainForm { get; private set; }

        public App()
        {
            AppConfig = new AppConfig();
            AppConfig.Load(Environment.SpecialFolder.ApplicationData, Path.Combine("RESTOCK", "POSAdapter"));

            WorkerInfo = new WorkerInfo();
            CoreMessage = new CoreMessage();

            Tray = new Tray(this);
            Tray.NotifyIcon.DoubleClick += OpenForm;

            // Pipe events come on timer threads: the window is opened on this one.
            var ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            SecondLaunchMessage.MessageChanged += message =>
            {
                if (message == "OpenForm")
                    ui.Post(_ => OpenForm(this, EventArgs.Empty), null);
            };

            ServiceInfo = new ServiceInfo();
            WorkerInfoPipe = new PipeClient<WorkerInfo>("restock.posadapter.b7c1ce2c-653d-4fa3-b81b-f12f0575ba1d", () => WorkerInfo);
            WorkerInfoPipe.Start();
            ServiceInfoPipe = new PipeClient<ServiceInfo>("restock.posadapter.d0700c46-e6cf-4e7e-b880-0bc46579d41f", () => ServiceInfo);
            ServiceInfoPipe.Start();
            SecondLaunchPipe = new PipeClient<CoreMessage>("restock.posadapter.6bdcf81d-6e08-4669-9c08-2505c824ae50", () => SecondLaunchMessage);
            SecondLaunchPipe.Start();
            WorkerContextRequestPipe = new PipeServer<WorkerContextRequest>("restock.posadapter.bded20c1-2d01-4230-a61e-ee7377e71fc0", () => WorkerContextRequest);
            WorkerContextRequestPipe.Start();
            WorkerMirrorTableRequestPipe = new PipeServer<WorkerMirrorTableRequest>("restock.posadapter.67d340e5-de87-4c1c-aef2-46285e80c609", () => WorkerMirrorTableRequest);
            WorkerMirrorTableRequestPipe.Start();
            CoreMessagePipe = new PipeServer<CoreMessage>("restock.posadapter.dde18917-ad3b-4988-bb01-8d50e3ee5825", () => CoreMessage);
            CoreMessagePipe.Start();
        }

        /// <summary>
        /// Shows the one main window, creating it again once it has been closed.
        /// </summary>
        public void OpenForm(object sender, EventArgs e)
        {
            if (MainForm == null || MainForm.IsDisposed)
                MainForm = new MainForm(this);

            MainForm.Show();
            MainForm.WindowState = FormWindowState.Normal;
            MainForm.Activate();
        }

        /// <summary>
        /// The service restarts the worker on each new "RestartWorker_" message, so the suffix
        /// changes every time.
        /// </summary>
        public void RestartWorker()
        {
            CoreMessage.Message = "RestartWorker_" + DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// MainForm.Close only minimizes, so the window is closed as a Form.
        /// </summary>
        public void Exit()
        {
            WorkerInfoPipe.Stop();
            ServiceInfoPipe.Stop();
            SecondLaunchPipe.Stop();
            WorkerContextRequestPipe.Stop();
            WorkerMirrorTableRequestPipe.Stop();
            CoreMessagePipe.Stop();

            Tray.NotifyIcon.Visible = false;
            Tray.NotifyIcon.Dispose();

            if (MainForm != null && !MainForm.IsDisposed)
                ((Form)MainForm).Close();

            Application.Exit();
        }
    }
}
