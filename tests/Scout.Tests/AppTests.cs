/*
 * Drives the tray app end to end: one static STA thread takes UI work from a queue, OnUiThread
 * posts a body to it and rethrows its exception on the test thread, and WithOpenApp builds an App
 * there, waits out its first pipe tick, opens the main form and always exits the app and releases
 * its pipes. Tests then set WorkerInfo fields as the worker would and read controls by name. Icons
 * and pictures are compared by the pixel at (8,8) against the app's own resources.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Scout.App14;
using Scout.Common14;
using Xunit;

namespace Scout.Tests
{
    /// <summary>
    /// The tray app as a user meets it: each test runs a real App on the tests' UI thread, with
    /// its settings in a fresh folder, and sets WorkerInfo where the worker would.
    /// </summary>
    public class AppTests : IDisposable
    {
        /// <summary>
        /// Unique per instance; xUnit builds a new instance for each test, so each test starts with
        /// no saved settings, while App instances within one test share them.
        /// </summary>
        readonly string settings = Path.Combine(Path.GetTempPath(), "scout-app-" + Guid.NewGuid().ToString("N"));

        public AppTests()
        {
            // Under Mono the application-data folder follows XDG_CONFIG_HOME, so settings the app
            // saves land in this test's folder.
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", settings);
        }

        public void Dispose()
        {
            // The folder exists only once something wrote to it; the recursive delete removes
            // saved settings and the browser log together.
            if (Directory.Exists(settings)) Directory.Delete(settings, true);
        }

        /// <summary>
        /// WinForms under Mono posts Application.Exit's quit message to the first thread that used
        /// it, so every test runs its app on that one thread. Left-over quit messages are drained,
        /// and a work that throws leaves the thread to the next.
        /// </summary>
        internal static readonly BlockingCollection<Action> UiWork = new BlockingCollection<Action>();

        static AppTests()
        {
            // Background, so the thread never keeps the test process alive; the catch keeps the
            // one UI thread running when a work item throws.
            var thread = new Thread(() => { foreach (var work in UiWork.GetConsumingEnumerable()) { try { work(); } catch (Exception) { } } }) { IsBackground = true };
            // WinForms expects its UI thread in a single-threaded apartment, and this must be set
            // before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        internal static void OnUiThread(Action body)
        {
            // Set on the UI thread and read here only after done is set, which orders the write
            // before the read.
            Exception error = null;
            var done = new ManualResetEventSlim();
            UiWork.Add(() =>
            {
                try { body(); } catch (Exception e) { error = e; }
                // Runs even when the body threw, so messages it queued are handled before the work
                // counts as done.
                Application.DoEvents();
                done.Set();
            });
            // A body still running after 30 seconds fails the test here.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            // Rethrows with the original stack trace, so an assertion that failed on the UI thread
            // is reported as this test's own failure.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        static void WithOpenApp(Action<App, Func<string, Control>> body)
        {
            // Declared outside the UI work so the finally below can release the pipes even when
            // the body fails.
            App app = null;
            try
            {
            OnUiThread(() =>
            {
                app = new App();
                // With no worker the app's pipe resets WorkerInfo once, on its first tick: that is
                // let pass before the test plays the worker.
                var ticked = new ManualResetEventSlim();
                ((Common14.IPC.PipeClient<WorkerInfo>)typeof(App).GetField("WorkerInfoPipe", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app)).ConnectorTick = _ => ticked.Set();
                // Pumps messages for at most 1000 rounds of 10 ms, about 10 seconds, so the tick
                // can run; if it never comes the test goes on anyway.
                for (var i = 0; i < 1000 && !ticked.IsSet; i++) { Application.DoEvents(); Thread.Sleep(10); }
                try
                {
                    // Opens the main form the way a user does, through the tray menu item named
                    // open.
                    app.Tray.NotifyIcon.ContextMenuStrip.Items["open"].PerformClick();
                    body(app, name => app.MainForm.Controls[name]);
                }
                finally
                {
                    // Runs on the UI thread in every case, so no app outlives its test on the
                    // shared thread.
                    app.Exit();
                }
            });
            }
            finally
            {
                // Runs on the test thread after the UI work returns, and only if the App
                // constructor got far enough to assign app.
                if (app != null)
                    WorkerTests.ReleasePipes(app);
            }
        }

        /// <summary>
        /// One pixel stands for the whole image; an Icon is first converted to a Bitmap, and any
        /// other object type makes the cast throw.
        /// </summary>
        static Color Pixel(object picture) => (picture as Bitmap ?? ((Icon)picture).ToBitmap()).GetPixel(8, 8);

        /// <summary>
        /// The resource is read by reflection as a non-public static property of the app's
        /// Resources class.
        /// </summary>
        static Color Resource(string name) => Pixel(typeof(App).Assembly.GetType("Scout.App14.Properties.Resources").GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));

        /// <summary>
        /// Fills WorkerInfo as a connected MaitreD worker would; the user status is the MetaStatus
        /// of the MaitreD tick job.
        /// </summary>
        static void Connect(App app)
        {
            app.WorkerInfo.Id = Guid.NewGuid();
            app.WorkerInfo.Version = "14.2.0";
            app.WorkerInfo.POS = new POSInfo { Name = "MaitreD", Version = "1 2 3" };
            app.WorkerInfo.UserStatus = new Worker14.Jobs.MaitreD_Scout__Tick().MetaStatus;
            app.WorkerInfo.Status = "AdaptaterConnected";
            // The tray follows the worker on the UI thread's next messages.
            Application.DoEvents();
        }

        [Fact]
        public void StartsWarningUntilAWorkerReportsAndOpensOnTheSearchingStatus()
        {
            WithOpenApp((app, control) =>
            {
                // With no worker report yet the tray shows the warning icon.
                Assert.Equal(Resource("icon_logostatus_warning"), Pixel(app.Tray.NotifyIcon.Icon));
                Assert.True(app.MainForm.Visible);
                Assert.Equal("Recherche de l'adaptateur…", control("txtStatus").Text);
                Assert.False(control("btnPair").Enabled);
            });
        }

        [Fact]
        public void ShowsWhatTheWorkerReports()
        {
            WithOpenApp((app, control) =>
            {
                Connect(app);
                Assert.Equal(Resource("icon_logostatus_success"), Pixel(app.Tray.NotifyIcon.Icon));
                Assert.Equal(Resource("image_status_success"), Pixel(((PictureBox)control("userStatus")).Image));
                Assert.Equal("Adaptateur connecté", control("txtStatus").Text);
                Assert.Equal("14.2.0", control("txtAdapter").Text);
                // The spaces in the reported POS version "1 2 3" are dropped, giving 123.
                Assert.Equal("MaitreD ( Version : 123 )", control("txtPOS").Text);

                // A worker started afresh in the same state keeps its status and picture.
                app.WorkerInfo.Id = Guid.NewGuid();
                Assert.Equal("Adaptateur connecté", control("txtStatus").Text);
                Assert.Equal(Resource("image_status_success"), Pixel(((PictureBox)control("userStatus")).Image));

                app.WorkerInfo.Status = "NoSuchStatus";
                // A status key the app doesn't know shows an ellipsis.
                Assert.Equal("…", control("txtStatus").Text);
                app.WorkerInfo.UserStatus = new Worker14.Jobs.POS__Unknown().MetaStatus;
                // The tray icon follows the new user status only after pending messages are
                // pumped.
                Application.DoEvents();
                Assert.Equal(Resource("icon_logostatus_warning"), Pixel(app.Tray.NotifyIcon.Icon));
            });
        }

        static string[] Texts(App app)
        {
            var form = app.MainForm;
            var labels = new[] { "lblLanguage", "lblAdapter", "lblStatus", "lblPOS", "lblContext", "lblMirrorTable", "btnPair", "btnClose", "btnHelp" };
            var menu = app.Tray.NotifyIcon.ContextMenuStrip.Items;
            // Thirteen texts in fixed order: the nine labels and buttons, then the form title, the
            // tray tooltip, and the open and exit items, so index 0 is lblLanguage and Length − 2
            // is open.
            return labels.Select(name => form.Controls[name].Text).Concat(new[] { form.Text, app.Tray.NotifyIcon.Text, menu["open"].Text, menu["exit"].Text }).ToArray();
        }

        static void Choose(App app, string language)
        {
            var combo = (ComboBox)app.MainForm.Controls["cboLanguage"];
            // FindStringExact gives -1 for a name not in the list, which clears the selection.
            combo.SelectedIndex = combo.FindStringExact(language);
        }

        [Fact]
        public void SwitchesLanguageEverywhereAndKeepsItAfterARestart()
        {
            string[] french = null, english = null;
            WithOpenApp((app, control) =>
            {
                french = Texts(app);
                Choose(app, "English");
                english = Texts(app);
                Assert.Equal("Language :", english[0]);
                Assert.Equal("Open", english[english.Length - 2]);
                // Every one of the thirteen texts must differ between the two languages.
                Assert.All(french.Zip(english, (fr, en) => fr != en), Assert.True);
            });
            // A second App in the same test reads what the first saved, since both use this test's
            // folder.
            WithOpenApp((app, control) =>
            {
                Assert.Equal(eLanguage.English, app.AppConfig.Language);
                Assert.Equal(english, Texts(app));
                Choose(app, "Français");
                Assert.Equal(french, Texts(app));
            });
            // The switch back to French persists as well.
            WithOpenApp((app, control) => Assert.Equal(french, Texts(app)));
        }

        [Fact]
        public void PairButtonOpensTheFormWhoseSaveWantsAGuid()
        {
            var key = Guid.NewGuid();
            // One slot per input tried in the pairing form.
            var enabled = new bool[4];
            WithOpenApp((app, control) =>
            {
                Connect(app);
                // The click below returns only after the pairing form closes, so a timer on the
                // same thread fills and saves the form from inside its message loop.
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    // Stopped first so the tick acts only once.
                    timer.Stop();
                    var form = Application.OpenForms.OfType<PairingForm>().Single();
                    // Empty text, a non-GUID, a GUID missing its first character, and an
                    // upper-case GUID padded with spaces; only the last enables Save, and it still
                    // saves as key.
                    var inputs = new[] { "", "not-a-key", key.ToString().Substring(1), " " + key.ToString().ToUpper() + " " };
                    for (var i = 0; i < inputs.Length; i++)
                    {
                        form.Controls["txtKey"].Text = inputs[i];
                        enabled[i] = form.Controls["btnSave"].Enabled;
                    }
                    ((Button)form.Controls["btnSave"]).PerformClick();
                };
                timer.Start();
                ((Button)control("btnPair")).PerformClick();

                Assert.Equal(new[] { false, false, false, true }, enabled);
                // Saving sends the GUID as the worker context and asks for a worker restart.
                Assert.Equal(key, app.WorkerContextRequest.Context);
                Assert.StartsWith("RestartWorker_", app.CoreMessage.Message);
            });
        }

        [Fact]
        public void MirrorTableRowShowsOnlyWhenAvailableAndClears()
        {
            WithOpenApp((app, control) =>
            {
                Connect(app);
                Assert.False(control("lblMirrorTable").Visible);
                app.WorkerInfo.MirrorTableAvailable = true;
                Assert.True(control("lblMirrorTable").Visible);
                Assert.True(control("btnMirrorTable").Visible);
                app.WorkerInfo.MirrorTable = "/Srv/Mirror";
                // The reported mirror path is shown in lower case.
                Assert.Equal("/srv/mirror", control("txtMirrorTable").Text);

                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                // Cancels the form opened last, the one btnMirrorTable shows, so no mirror request
                // is made.
                timer.Tick += (s, e) => { timer.Stop(); Application.OpenForms.Cast<Form>().Last().CancelButton.PerformClick(); };
                timer.Start();
                ((Button)control("btnMirrorTable")).PerformClick();
                // The timer has fired and stopped by the time the click returns, so the dialog was
                // shown and cancelled.
                Assert.False(timer.Enabled);
                Assert.Null(app.WorkerMirrorTableRequest);

                app.WorkerInfo.CanConfigure = true;
                ((Button)control("btnMirrorTableClear")).PerformClick();
                // With CanConfigure set, clearing requests an empty path and leaves no core
                // message.
                Assert.Equal("", app.WorkerMirrorTableRequest.Path);
                Assert.Null(app.CoreMessage.Message);

                app.WorkerInfo.MirrorTableAvailable = false;
                Assert.False(control("txtMirrorTable").Visible);
            });
        }

        [Fact]
        public void HelpOpensTheSupportPageWithTheWorkerInfo()
        {
            // BROWSER points at a script under S3StandIn.Root and BROWSER_LOG at a file in this
            // test's folder; the test expects that file to hold the URL the app opened.
            var log = Path.Combine(settings, "browser.log");
            Directory.CreateDirectory(settings);
            System.Environment.SetEnvironmentVariable("BROWSER", Path.Combine(S3StandIn.Root, "stubs", "browser.sh"));
            System.Environment.SetEnvironmentVariable("BROWSER_LOG", log);
            string data = null;
            WithOpenApp((app, control) =>
            {
                Connect(app);
                // Expected data: WorkerInfo as JSON, UTF-8 encoded, then Base64; the URL carries
                // it escaped.
                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(app.WorkerInfo)));
                ((Button)control("btnHelp")).PerformClick();
            });
            // The URL is written by another process, so the log is polled up to 100 times at 100
            // ms, about 10 seconds.
            for (var i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(100);
            Assert.Equal("https://www.vendor.example/support?topic=posadapter&data=" + Uri.EscapeDataString(data), File.ReadAllText(log).Trim());
        }

        [Fact]
        public void CloseButtonKeepsTheWindowAndOpenMakesANewOneAfterItIsClosed()
        {
            WithOpenApp((app, control) =>
            {
                var first = app.MainForm;
                ((Button)control("btnClose")).PerformClick();
                // While the form is only hidden, opening again reuses it.
                app.OpenForm(null, null);
                Assert.Same(first, app.MainForm);

                ((Form)first).Close();
                // Closing disposes the form, so the next open must build a new one.
                Assert.True(first.IsDisposed);
                app.WorkerInfo.Id = Guid.NewGuid();
                app.Tray.NotifyIcon.ContextMenuStrip.Items["open"].PerformClick();
                Assert.NotSame(first, app.MainForm);
                // The new form, opened once a worker Id was set, enables btnPair.
                Assert.True(control("btnPair").Enabled);
            });
        }

        [Fact]
        public void TrayExitEndsTheAppWithoutAnIcon()
        {
            App app = null;
            OnUiThread(() =>
            {
                app = new App();
                app.OpenForm(null, null);
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) => { timer.Stop(); app.Tray.NotifyIcon.ContextMenuStrip.Items["exit"].PerformClick(); };
                timer.Start();
                // Blocks the UI thread in a message loop until the tray's exit item ends it; the
                // timer fires inside this loop.
                Application.Run();
            });
            // Released from the test thread after the UI work has returned.
            WorkerTests.ReleasePipes(app);
            // Exit has hidden the tray icon and disposed the main form opened above.
            Assert.False(app.Tray.NotifyIcon.Visible);
            Assert.True(app.MainForm.IsDisposed);
        }
    }
}
