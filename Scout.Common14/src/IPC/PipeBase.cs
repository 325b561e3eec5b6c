/*
 * Runs a background polling loop that keeps one pipe stream and its reader or writer alive and
 * lets a subclass exchange the shared data object over it once per round. A timer fires every 1 to
 * 100 ms; each tick takes a per-instance mutex, stops the timer, runs Work and restarts the timer
 * unless Stop was called meanwhile. Work creates the pipe and its facilitator lazily, connects,
 * and then calls the subclass Sync with fresh data from ConnectorData before disconnecting. A
 * failed round reports the last success time through ConnectorTick and, except for connect
 * timeouts, discards pipe and facilitator so the next tick rebuilds them. Nothing runs until Start
 * is called.
 */
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Threading;
using System.Timers;

namespace Scout.Common14.IPC
{
    /// <summary>
    /// TFacilitator wraps the pipe for reading or writing and is created and discarded together
    /// with it; TData needs a parameterless constructor so a subclass can build a default instance.
    /// </summary>
    public abstract class PipeBase<TPipeStream, TFacilitator, TData>
        : IDisposable
        where TPipeStream : PipeStream
        where TFacilitator : class, IDisposable
        where TData : class, new()
    {
        /// <summary>
        /// Lets only one tick run Work at a time; a tick that finds it held returns without
        /// waiting. The random name gives each instance its own mutex.
        /// </summary>
        private Mutex Mutex = new Mutex(false, Guid.NewGuid().ToString());

        /// <summary>
        /// Sentinel line that the reading side treats as "no change" and ignores.
        /// </summary>
        protected const string NOT_MODIFIED = "553b3fe4-bac1-42e1-b60d-fa1fa043e6a6";

        protected string Key;
        private TPipeStream Pipe;
        private System.Timers.Timer Timer;
        /// <summary>
        /// Set by Stop, so that a tick that is running then does not start the timer again.
        /// </summary>
        private bool Stopped;
        /// <summary>
        /// Upper bound in milliseconds for the random timer interval.
        /// </summary>
        private const int Frequency = 100;
        private TFacilitator Facilitator;

        #region Implementation Abstract Contract
        protected abstract TPipeStream Pipe_Instantiate(string key);
        protected abstract void Pipe_Connect(TPipeStream pipe);
        protected abstract void Pipe_OnConnectFailure(TPipeStream pipe, TData data);
        protected abstract void Pipe_Disconnect(TPipeStream pipe);
        protected abstract void Pipe_Trash(TPipeStream pipe);
        protected abstract TFacilitator Facilitator_Instantiate(TPipeStream pipe);
        protected abstract void Facilitator_Trash(TFacilitator facilitator);
        protected abstract void Sync(TPipeStream pipe, TFacilitator facilitator, TData data);
        #endregion
        #region Client/Server difference management
        /// <summary>
        /// Supplies the object that a round reads into or writes from; it is called again for every
        /// round that reaches Sync and on every connect failure.
        /// </summary>
        protected Func<TData> ConnectorData { get; set; }
        #endregion Client/Server difference management
        #region Client/Server shared properties
        /// <summary>
        /// Called after each failed or unconnected round with the time of the last successful Sync,
        /// or null if there has been none since construction or Stop.
        /// </summary>
        public Action<DateTime?> ConnectorTick { get; set; }
        /// <summary>
        /// Time at which a stall longer than Timeout was first noticed; cleared by the next
        /// successful Sync.
        /// </summary>
        public DateTime? LastTimeout { get; set; }
        #endregion
        /// <summary>
        /// Last JSON line written or applied; the client compares against it to skip repeats.
        /// </summary>
        protected string LastData { get; set; }
        /// <summary>
        /// Milliseconds allowed since the last successful Sync before a stall is recorded; null
        /// turns the check off.
        /// </summary>
        public Int32? Timeout { get; set; } = 2000;
        private DateTime? LastDate { get; set; }
        public PipeBase(string key, Func<TData> data)
        {
            Key = key;
            ConnectorData = data;
            Timer = new System.Timers.Timer();
            // Chosen once per instance: Next(1, 101) yields 1 to 100 ms.
            Timer.Interval = RandomInterval();
            Timer.Elapsed += new ElapsedEventHandler((object _sender, ElapsedEventArgs _event) =>
            {
                // Zero wait, so if a previous tick still holds the mutex this tick is dropped
                // rather than queued.
                if (this.Mutex.WaitOne(TimeSpan.Zero, true))
                {
                    // The timer stays stopped while Work runs and restarts in finally, even when an
                    // exception is swallowed, unless Stop was called meanwhile.
                    Timer.Stop();
                    try { Work(); return; }
                    catch (Exception) { return; }
                    finally { this.Mutex.ReleaseMutex(); lock (Timer) { if (!Stopped) Timer.Start(); } }
                }
            });
        }
        public void Start()
        {
            lock (Timer) { Stopped = false; Timer.Start(); }
        }
        public void Stop()
        {
            lock (Timer) { Stopped = true; Timer.Stop(); }
            // Clearing LastData and LastDate means that after a restart the first line is not
            // skipped as a repeat and the stopped time is not counted as a stall.
            LastData = null;
            LastDate = null;
        }
        private Int32 RandomInterval()
        {
            var random = new Random();
            return random.Next(1, (Frequency + 1));
        }
        private void Work()
        {
            var now = DateTime.Now;
            // Only the first tick after more than Timeout ms without a successful Sync is skipped,
            // and it just records LastTimeout; later ticks go on because LastTimeout is then set.
            // Example: Timeout 2000, last Sync at 10:00:00.000 and a tick at 10:00:02.050 set
            // LastTimeout and do nothing else. No further stall is recorded until a Sync succeeds
            // again.
            if (Timeout != null && LastTimeout == null && LastDate != null && (now - LastDate.Value).TotalMilliseconds > Timeout.Value)
            {
                LastTimeout = now;
                return;
            }
            if (Pipe == null)
            {
                // A creation failure only reports the tick; nothing exists yet that would need
                // discarding.
                try { Pipe = Pipe_Instantiate(Key); }
                catch (Exception) { Tick(); return; }
            }
            if (Pipe != null && Facilitator == null)
            {
                try { Facilitator = Facilitator_Instantiate(Pipe); }
                catch (Exception) { Tick(); return; }
            }
            if (Pipe != null && !Pipe.IsConnected)
            {
                try
                {
                    // A TimeoutException keeps the pipe for another try on the next tick; any
                    // other exception discards both pipe and facilitator.
                    Pipe_Connect(Pipe);
                    if (!Pipe.IsConnected)
                    {
                        // The subclass decides what an absent peer means for the data; the client,
                        // for example, resets it to defaults.
                        Pipe_OnConnectFailure(Pipe, ConnectorData());
                    }
                }
                catch (TimeoutException) { Tick(); return; }
                catch (Exception) { Tick(); Trash(); return; }
            }
            if (Pipe != null && Pipe.IsConnected)
            {
                try
                {
                    // Success moves LastDate forward and clears the stall marker; ConnectorTick is
                    // not called on success.
                    Sync(Pipe, Facilitator);
                    LastDate = now;
                    LastTimeout = null;
                }
                catch (Exception) { Tick(); Trash(); return; }
            }
            else
            {
                Tick(); return;
            }
            if (Pipe != null && Pipe.IsConnected)
            {
                // Ends the round so that the next tick connects again; the client's override does
                // nothing, so the client stays connected across rounds.
                Pipe_Disconnect(Pipe);
            }
        }
        private void Tick()
        {
            if (ConnectorTick != null)
            {
                ConnectorTick(LastDate);
            }
        }
        private void Sync(TPipeStream pipe, TFacilitator facilitator)
        {
            // Fetches a fresh data object for every round.
            var data = ConnectorData();
            Sync(Pipe, Facilitator, data);
        }
        private void Populate(TData source, TData destination)
        {
            if (source != null && destination != null)
            {
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(source), destination);
            }
        }
        private void Trash()
        {
            // The pipe is discarded before its facilitator; both fields go back to null so that
            // Work recreates them.
            TrashPipe();
            TrashFacilitator();
        }
        private void TrashPipe()
        {
            if (Pipe != null)
            {
                Pipe_Trash(Pipe);
                Pipe = default(TPipeStream);
            }
        }
        private void TrashFacilitator()
        {
            if (Facilitator != null)
            {
                Facilitator_Trash(Facilitator);
                Facilitator = default(TFacilitator);
            }
        }

        public void Dispose()
        {
            // Timer and mutex are disposed first, then pipe and facilitator are discarded through
            // the subclass hooks.
            Timer.Dispose();
            Mutex.Dispose();
            if (Pipe != null)
            {
                Pipe_Trash(Pipe);
                Pipe = default(TPipeStream);
            }
            if (Facilitator != null)
            {
                Facilitator_Trash(Facilitator);
                Facilitator = default(TFacilitator);
            }
        }
    }
}
