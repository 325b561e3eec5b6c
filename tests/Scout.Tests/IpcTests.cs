using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Scout.App14;
using Scout.Common14;
using Xunit;

namespace Scout.Tests
{
    /// <summary>
    /// The tray app, running its message loop as Program does, and a worker talking over their
    /// real pipes.
    /// </summary>
    public class IpcTests : IDisposable
    {
        App App;

        void StartApp()
        {
            var started = new ManualResetEventSlim();
            AppTests.UiWork.Add(() =>
            {
                App = new App();
                App.OpenForm(null, null);
                started.Set();
                Application.Run();
            });
            Assert.True(started.Wait(30000));
        }

        T OnApp<T>(Func<T> read)
        {
            return (T)App.MainForm.Invoke(read);
        }

        public void Dispose()
        {
            if (App != null)
            {
                App.MainForm.Invoke((Action)App.Exit);
                WorkerTests.ReleasePipes(App);
            }
            WorkerTests.StopWorkers();
        }

        [Fact]
        public void TrayShowsTheWorkersStateAndFollowsIt()
        {
            var worker = WorkerTests.StartWorker(null);
            StartApp();

            WorkerTests.WaitFor(() => App.WorkerInfo.Status == "PairingKeyConfiguration" && App.WorkerInfo.CanConfigure == true, 20);
            Assert.Equal(worker.Config.Scout.Id, App.WorkerInfo.Id);
            Assert.Equal(typeof(Worker14.Worker).Assembly.GetName().Version.ToString(), App.WorkerInfo.Version);
            WorkerTests.WaitFor(() => OnApp(() => App.MainForm.Controls["txtStatus"].Text) == Localization.ResourceManager.GetStringOrNull("PairingKeyConfiguration"), 10);
            Assert.Equal(App.WorkerInfo.Version, OnApp(() => App.MainForm.Controls["txtAdapter"].Text));
            Assert.Equal(App.WorkerInfo.Version, OnApp(() => App.MainForm.Controls["txtAdapter"].Text));
        }

        [Fact]
        public void KeyPairedInTheAppIsTheContextTheWorkerUses()
        {
            var worker = WorkerTests.StartWorker(null);
            var key = Guid.NewGuid();
            StartApp();
            WorkerTests.WaitFor(() => App.WorkerInfo.CanConfigure == true, 20);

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

            try { WorkerTests.WaitFor(() => WorkerTests.Keys("context/" + key + "/workspace/").Any(x => x.EndsWith("/environment.json")), 20); }
            catch { throw new Exception(Newtonsoft.Json.JsonConvert.SerializeObject(App.WorkerContextRequest) + Newtonsoft.Json.JsonConvert.SerializeObject(worker.WorkerContextRequest) + worker.JobWorker.CurrentJob.GetType().Name + System.IO.File.Exists("/tmp/CoreFxPipe_restock.posadapter.bded20c1-2d01-4230-a61e-ee7377e71fc0")); }
            WorkerTests.WaitFor(() => App.WorkerInfo.Context == key, 10);
            WorkerTests.WaitFor(() => OnApp(() => App.MainForm.Controls["txtContext"].Text) == key.ToPartiallyMaskedString(), 10);
            Assert.Null(App.CoreMessage.Message);
        }
    }
}
