/*
 * Exercises the worker inside the test process. StartWorker builds a Worker with a fresh scout id,
 * an optional pairing context and the shared AWS settings, then runs it on a background thread.
 * StopWorkers, called from each test class's Dispose, aborts those threads and disposes their
 * pipes. WaitFor and Keys are reused by other test classes, and the tests cover paired, unpaired
 * and locked-out workers and a second worker program.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon.S3;
using Amazon.S3.Model;
using Scout.Worker14;
using Xunit;

namespace Scout.Tests
{
    public class WorkerTests : IDisposable
    {
        /// <summary>
        /// Runs a worker in the background, as Program does, until the test has seen what it waits for.
        /// </summary>
        internal static Worker StartWorker(Guid? context, string bucket = S3StandIn.Bucket)
        {
            // The variable is set for the whole test process, so every worker started here ticks
            // every 100 ms.
            System.Environment.SetEnvironmentVariable("RESTOCK_TICK_MS", "100");
            var worker = new Worker { Config = new Config() };
            worker.Config.Scout = new Common14.WorkerScoutConfig { Id = Guid.NewGuid(), Date = DateTime.UtcNow };
            // A null context leaves the worker unpaired, so it waits for a key.
            worker.Config.Context.Id = context;
            worker.Config.Aws = S3StandIn.AwsConfig;
            worker.Config.Aws.Bucket = bucket;
            // As a background thread it cannot keep the test host alive; it is recorded so
            // StopWorkers can end it.
            var thread = new Thread(worker.Start) { IsBackground = true };
            Threads[worker] = thread;
            thread.Start();
            return worker;
        }

        static readonly System.Collections.Generic.Dictionary<Worker, Thread> Threads = new System.Collections.Generic.Dictionary<Worker, Thread>();

        /// <summary>
        /// Ends the chains and pipes of the workers started so far, so that none is left for later
        /// tests. Test classes that start workers call it when each test ends.
        /// </summary>
        internal static void StopWorkers()
        {
            foreach (var started in Threads)
            {
                // Abort raises a ThreadAbortException in the worker's thread, and Join waits up to
                // ten seconds before the pipes are disposed.
                started.Value.Abort();
                started.Value.Join(10000);
                ReleasePipes(started.Key);
            }
            Threads.Clear();
        }

        public void Dispose()
        {
            StopWorkers();
        }

        /// <summary>
        /// A stopped pipe keeps its name in this process: the pipes of a program that the tests
        /// end are disposed, so that the next one can take the names.
        /// </summary>
        internal static void ReleasePipes(object program)
        {
            // Only non-public instance fields declared on the runtime type are searched, not
            // private fields of base classes. Null fields are skipped, and any error, including a
            // field that is not IDisposable, is ignored.
            foreach (var field in program.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(x => x.Name.EndsWith("Pipe")))
            {
                try { ((IDisposable)field.GetValue(program))?.Dispose(); }
                catch (Exception) { }
            }
        }

        internal static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            // The condition is tested before each 200 ms sleep, so a true condition returns at
            // once and a false one fails with "timed out" once the deadline has passed.
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                Thread.Sleep(200);
            }
        }

        internal static string[] Keys(string prefix)
        {
            using (var client = new AmazonS3Client("test", "test", Amazon.RegionEndpoint.USEast1))
            {
                // A single ListObjectsV2 call returns at most 1000 keys, so only the first page
                // under the prefix is seen.
                return client.ListObjectsV2(new ListObjectsV2Request { BucketName = S3StandIn.Bucket, Prefix = prefix }).S3Objects.Select(x => x.Key).ToArray();
            }
        }

        [Fact]
        public void PairedWorkerUploadsItsEnvironmentAndRetriesWhenNoPOSIsFound()
        {
            var context = Guid.NewGuid();
            var worker = StartWorker(context);

            WaitFor(() => worker.JobWorker.CurrentJob?.Status == "POSUnknownRetryScheduled");
            var keys = Keys("context/" + context + "/");
            Assert.Contains(keys, x => x.StartsWith("context/" + context + "/workspace/") && x.EndsWith("/environment.json"));
            Assert.DoesNotContain(keys, x => x.EndsWith("/pos.json"));
            Assert.Contains("context/" + context + "/lock.json", keys);

            // The running worker leaves certificates checked: one that does not name its host is refused.
            var error = Assert.Throws<System.Net.WebException>(() => System.Net.WebRequest.Create(new UriBuilder(S3StandIn.Endpoint) { Host = "localhost" }.Uri).GetResponse().Dispose());
            Assert.Equal(System.Net.WebExceptionStatus.TrustFailure, error.Status);
        }

        [Fact]
        public void UnpairedWorkerWaitsForAKeyAndTakesTheOneTheAppSends()
        {
            var worker = StartWorker(null);
            WaitFor(() => worker.JobWorker.CurrentJob is Worker14.Jobs.AwsContext__WaitForContext);
            Assert.Equal("PairingKeyConfiguration", worker.JobWorker.CurrentJob.Status);
            Assert.True(worker.JobWorker.CurrentJob.CanConfigure);

            var context = Guid.NewGuid();
            // Setting the request plays the part of the app sending a key; the worker is expected
            // to upload its environment under that context.
            worker.WorkerContextRequest = new Common14.WorkerContextRequest { Context = context };
            WaitFor(() => Keys("context/" + context + "/workspace/").Any(x => x.EndsWith("/environment.json")));
            Assert.Equal(context, worker.Config.Context.Id);
        }

        [Fact]
        public void ContextThatIsLockedByAnotherScoutIsNotUsed()
        {
            var context = Guid.NewGuid();
            var other = StartWorker(context);
            WaitFor(() => other.JobWorker.CurrentJob?.Status == "POSUnknownRetryScheduled");

            // The second worker gets the context the first one still holds, and falls back to
            // waiting for a key.
            var worker = StartWorker(context);
            WaitFor(() => worker.JobWorker.CurrentJob is Worker14.Jobs.AwsContext__WaitForContext);
            Assert.Equal(context, worker.JobWorker.Context.LastContextAttempted);
        }

        [Fact]
        public void SecondCopyOfTheWorkerExitsAtOnce()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "restock.posadapter.worker9.exe");
            Func<Process> start = () => Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            var first = start();
            try
            {
                Thread.Sleep(3000);
                var second = start();
                // Reading to the end returns once the second copy closes stdout, before its exit
                // is awaited.
                second.StandardOutput.ReadToEnd();
                Assert.True(second.WaitForExit(10000));
                Assert.False(first.HasExited);
            }
            finally
            {
                Process.Start("kill", first.Id.ToString()).WaitForExit();
            }
        }
    }
}
