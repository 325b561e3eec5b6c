using System;
using System.IO;
using System.Windows.Forms;

using Scout.Common14;

namespace Scout.App14
{
    /// <summary>
    /// The tray app's state and actions. WorkerInfo is one long-lived object that is filled in
    /// place with what the worker reports. The two requests stay null until the user makes one;
    /// they and CoreMessage are what the worker and the service are given.
    /// </summary>
    public class App
    {
        public AppConfig AppConfig { get; private set; }

        public WorkerInfo WorkerInfo { get; private set; }

        public WorkerContextRequest WorkerContextRequest { get; set; }

        public WorkerMirrorTableRequest WorkerMirrorTableRequest { get; set; }

        public CoreMessage CoreMessage { get; private set; }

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
            Tray.NotifyIcon.Visible = false;
            Tray.NotifyIcon.Dispose();

            if (MainForm != null && !MainForm.IsDisposed)
                ((Form)MainForm).Close();

            Application.Exit();
        }
    }
}
