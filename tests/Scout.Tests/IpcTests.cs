/*
 * Runs the tray App on the tests' UI thread (AppTests.UiWork) with its own message loop, next to
 * workers from WorkerTests. The tests check what the App learns from the workers over pipes and
 * what it shows in its window. StartApp records each App's synchronization context and an end
 * signal in Loops. ExitApp uses them to reach that loop and to wait until it has ended. Dispose
 * exits the App and stops the workers after every test.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Scout.App14;
using Scout.Common14;
using Scout.Common14.IPC;
using Xunit;

namespace Scout.Tests
{
    /// <summary>
    /// The tray app, running its message loop as Program does, and the other programs talking to
    /// it over their real pipes.
    /// </summary>
    public class IpcTests : IDisposable
    {
        /// <summary>
        /// Set by each test that starts an App, so Dispose can exit it.
        /// </summary>
        App App;

        /// <summary>
        /// For each App, holds the synchronization context of its loop's thread and the event that
        /// is set when that loop returns.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<App, Tuple<SynchronizationContext, ManualResetEventSlim>> Loops = new System.Collections.Generic.Dictionary<App, Tuple<SynchronizationContext, ManualResetEventSlim>>();

        internal static App StartApp()
        {
            App app = null;
            var started = new ManualResetEventSlim();
            var ended = new ManualResetEventSlim();
            // Queued to the tests' UI thread. The App is built and its window opened there,
            // because form controls belong to the thread that creates them.
            AppTests.UiWork.Add(() =>
            {
                try
                {
                    app = new App();
                    app.OpenForm(null, null);
                    // Captured after the form exists, when WinForms has installed its
                    // synchronization context on this thread, and before Application.Run blocks.
                    Loops[app] = Tuple.Create(SynchronizationContext.Current, ended);
                    started.Set();
                    // Blocks until the loop ends; the finally block then sets ended, even if the
                    // App throws.
                    Application.Run();
                }
                finally
                {
                    ended.Set();
                }
            });
            // Waits up to 30 s for the window; a timeout fails the test instead of hanging it.
            Assert.True(started.Wait(30000));
            return app;
        }

        /// <summary>
        /// Exits the app as its tray does; should its message loop still run, it is ended, so that
        /// the tests' UI thread goes on to the next test.
        /// </summary>
        internal static void ExitApp(App app)
        {
            var loop = Loops[app];
            // Send runs Exit on the loop's thread and waits for it to finish.
            loop.Item1.Send(_ => app.Exit(), null);
            // If the loop has not ended within 5 s, ExitThread is posted to end it, and the next
            // wait allows up to 5 s more.
            if (!loop.Item2.Wait(5000))
                loop.Item1.Post(_ => Application.ExitThread(), null);
            loop.Item2.Wait(5000);
            WorkerTests.ReleasePipes(app);
        }

        internal static string Shown(App app, string control)
        {
            // Reads the named control through Invoke, so the read happens on the thread that owns
            // the form.
            return (string)app.MainForm.Invoke((Func<string>)(() => app.MainForm.Controls[control].Text));
        }

        public void Dispose()
        {
            if (App != null)
                ExitApp(App);
            WorkerTests.StopWorkers();
        }

        [Fact]
        public void TrayShowsTheWorkersStateAndFollowsIt()
        {
            var worker = WorkerTests.StartWorker(null);
            App = StartApp();

            // A worker started with no context is expected to wait for a pairing key, which the
            // App must report with CanConfigure set to true.
            WorkerTests.WaitFor(() => App.WorkerInfo.Status == "PairingKeyConfiguration" && App.WorkerInfo.CanConfigure == true, 20);
            Assert.Equal(worker.Config.Scout.Id, App.WorkerInfo.Id);
            // The reported version is the worker assembly's version; the window shows it in
            // txtAdapter.
            Assert.Equal(typeof(Worker14.Worker).Assembly.GetName().Version.ToString(), App.WorkerInfo.Version);
            // txtStatus must show the localized text for the worker's status name.
            WorkerTests.WaitFor(() => Shown(App, "txtStatus") == Localization.ResourceManager.GetStringOrNull("PairingKeyConfiguration"), 10);
            Assert.Equal(App.WorkerInfo.Version, Shown(App, "txtAdapter"));
        }

        [Fact]
        public void KeyPairedInTheAppIsTheContextTheWorkerUses()
        {
            WorkerTests.StartWorker(null);
            var key = Guid.NewGuid();
            App = StartApp();
            WorkerTests.WaitFor(() => App.WorkerInfo.CanConfigure == true, 20);

            // The timer fires 50 ms after btnPair is clicked and fills and saves the PairingForm
            // that is open by then. BeginInvoke keeps the test thread free while the click runs on
            // the UI thread.
            App.MainForm.BeginInvoke((Action)(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    var form = Application.OpenForms.OfType<PairingForm>().Single();
                    form.Controls["txtKey"].Text = key.ToString();
                    ((Button)form.Controls["btnSave"]).PerformClick();
                };
                timer.Start();
                ((Button)App.MainForm.Controls["btnPair"]).PerformClick();
            }));

            // The worker shows that it took the key by writing environment.json under that
            // context's workspace; the App must then report the context and show it masked.
            WorkerTests.WaitFor(() => WorkerTests.Keys("context/" + key + "/workspace/").Any(x => x.EndsWith("/environment.json")));
            WorkerTests.WaitFor(() => App.WorkerInfo.Context == key, 10);
            WorkerTests.WaitFor(() => Shown(App, "txtContext") == key.ToPartiallyMaskedString(), 10);
            Assert.Null(App.CoreMessage.Message);
        }

        [Fact]
        public void SecondLaunchOpensTheWindowOfTheFirst()
        {
            App = StartApp();
            // The window is closed first, so the test can see it opened again.
            App.MainForm.Invoke((Action)(() => ((Form)App.MainForm).Close()));

            // What a second launch sends (Program.StartSafe).
            var secondLaunch = new PipeServer<CoreMessage>("restock.posadapter.6bdcf81d-6e08-4669-9c08-2505c824ae50", () => new CoreMessage { Message = "OpenForm" });
            // The App is expected to connect to this server and receive "OpenForm".
            secondLaunch.Start();
            try
            {
                // MainForm may be a disposed form until it is opened again, so IsDisposed is
                // checked before Invoke.
                WorkerTests.WaitFor(() => !App.MainForm.IsDisposed && (bool)App.MainForm.Invoke((Func<bool>)(() => App.MainForm.Visible)), 20);
            }
            finally
            {
                // Errors from disposal are ignored, so they cannot hide the result of the wait.
                try { secondLaunch.Dispose(); }
                catch (Exception) { }
            }
        }
    }
}
