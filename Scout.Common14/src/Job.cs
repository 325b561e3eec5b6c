/*
 * Provides base classes for Quartz jobs. QuartzJob bridges Quartz's task-returning IJob.Execute to
 * a synchronous abstract Execute and reads per-class metadata from JobStatusAttribute and
 * JobOnExceptionAttribute on the runtime type. Job runs the overridable Do inside DoSafe and keeps
 * its returned Type in Next. When Do throws, it traces the exception, stores it in Exception and
 * takes Next from the OnException attribute instead. JobHooks holds a static callback that
 * TraceException invokes for every exception level it writes, and the Sleep helpers pace work
 * while writing a trace line.
 */
using System;
using Quartz;
using System.Linq;
using System.Diagnostics;

namespace Scout.Common14
{
    public abstract class QuartzJob : IJob
    {
        public abstract void Execute(IJobExecutionContext context);
        /// <summary>
        /// The job runs to completion on Quartz's thread before an already completed task is
        /// returned.
        /// </summary>
        System.Threading.Tasks.Task IJob.Execute(IJobExecutionContext context) { Execute(context); return System.Threading.Tasks.Task.CompletedTask; }

        public UserStatus? MetaStatus
        {
            get
            {
                // The lookup uses GetType(), so an attribute on the concrete subclass, or one
                // inherited from a base, applies; the property returns null when none is present.
                JobStatusAttribute attribute = GetType().GetCustomAttributes(typeof(JobStatusAttribute), true).Cast<JobStatusAttribute>().FirstOrDefault();
                if (attribute != null)
                {
                    return attribute.MetaStatus;
                }

                return null;
            }
        }

        public string Status
        {
            get
            {
                JobStatusAttribute attribute = GetType().GetCustomAttributes(typeof(JobStatusAttribute), true).Cast<JobStatusAttribute>().FirstOrDefault();
                if (attribute != null)
                {
                    return attribute.Status;
                }

                return null;
            }
        }

        public bool? CanConfigure
        {
            get
            {
                JobStatusAttribute attribute = GetType().GetCustomAttributes(typeof(JobStatusAttribute), true).Cast<JobStatusAttribute>().FirstOrDefault();
                if (attribute != null)
                {
                    return attribute.CanConfigure;
                }

                return null;
            }
        }

        public Type OnException
        {
            get
            {
                JobOnExceptionAttribute attribute = GetType().GetCustomAttributes(typeof(JobOnExceptionAttribute), true).Cast<JobOnExceptionAttribute>().FirstOrDefault();
                if (attribute != null)
                {
                    return attribute.Next;
                }

                return null;
            }
        }
    }

    public static class JobHooks
    {
        public delegate void TraceExceptionEventHandler(Exception e);
        public static TraceExceptionEventHandler OnExceptionEvent { get; set; }
    }

    /// <summary>
    /// Each type parameter is constrained to name the other two, so a job, its worker and its
    /// context form one closed set of types, and all three need public parameterless constructors.
    /// </summary>
    public class Job<TJob, TJobWorker, TJobContext> : QuartzJob where TJob : Job<TJob, TJobWorker, TJobContext>, new() where TJobWorker : JobWorker<TJob, TJobWorker, TJobContext>, new() where TJobContext : JobContext<TJob, TJobWorker, TJobContext>, new()
    {
        public TJobWorker Worker { get; set; }
        public TJobContext Context { get; set; }

        /// <summary>
        /// Execute discards DoSafe's return value, so callers read Next and Exception after Quartz
        /// has run the job; the private setters mean only DoSafe changes them.
        /// </summary>
        public Type Next { get; private set; }
        public Exception Exception { get; private set; }

        public override void Execute(IJobExecutionContext context)
        {
            DoSafe();

        }

        Type DoSafe()
        {
            try
            {
                Next = Do();
            }
            catch (Exception e)
            {
                // The exception is traced twice in different shapes: as JSON with one inner level
                // by the extension method, then as an indented tree covering every inner level by
                // TraceException, which also fires the hook.
                e.Trace();
                TraceException("Exception", e);
                Exception = e;
                Type onException = OnException;
                if (onException != null)
                {
                    Next = onException;
                }
                else
                {
                    // With no JobOnExceptionAttribute, Next is reset to null rather than keeping a
                    // value from an earlier run.
                    Next = null;
                }
            }

            return Next;
        }

        public virtual Type Do()
        {
            return null;
        }

        /// <summary>
        /// Invokes the hook before writing, and the recursion invokes it again for each inner
        /// exception, so an exception with two inner levels reaches the hook three times. Each
        /// level's block sits one indent deeper, and the closing Unindent balances the opening
        /// Indent.
        /// </summary>
        void TraceException(string title, Exception e)
        {
            if (JobHooks.OnExceptionEvent != null)
            {
                JobHooks.OnExceptionEvent.Invoke(e);
            }
            Trace.WriteLine(string.Format("{0} :", title));
            Trace.Indent();
            Trace.WriteLine(string.Format("Type : {0}", e.GetType().FullName));
            Trace.WriteLine(string.Format("Message : {0}", e.Message));
            Trace.WriteLine(string.Format("Source : {0}", e.Source));
            if (!string.IsNullOrEmpty(e.StackTrace))
            {
                Trace.WriteLine("Stacktrace :");
                Trace.Indent();
                // Splitting on '\r' leaves each following piece starting with '\n' and
                // indentation. The regex strips whitespace and commas at both ends, so "\n   at
                // A.B()" becomes "at A.B()".
                e.StackTrace.Split('\r').ToList().ForEach(x => Trace.WriteLine(System.Text.RegularExpressions.Regex.Replace(x, @"^[\s,]+|[\s,]+$", "")));
                Trace.Unindent();
            }

            if (e.InnerException != null)
            {
                TraceException("Inner exception", e.InnerException);
            }

            Trace.Unindent();
        }

        /// <summary>
        /// A zero or negative delay returns without tracing. A delay longer than int milliseconds
        /// can hold (about 24.8 days) makes Convert.ToInt32 throw.
        /// </summary>
        protected void Sleep(TimeSpan delay)
        {
            if (delay > TimeSpan.Zero)
            {
                Trace.IndentLevel = (int)JobWorkerTraceIndents.ConcerningJob;
                Trace.WriteLine(string.Format("Sleeping... ({0})", delay.ToString()));
                System.Threading.Thread.Sleep(Convert.ToInt32(delay.TotalMilliseconds));
            }
        }

        /// <summary>
        /// Static fields in a generic class exist once per constructed type, so each Job
        /// combination has its own Random and its own cached tick.
        /// </summary>
        readonly static Random SystRnd = new Random();
        /// <summary>
        /// -1 means the environment has not been read yet, 0 selects the random default, and a
        /// positive value is a fixed tick in milliseconds.
        /// </summary>
        static int SleepMsFromEnv = -1;

        protected void SleepBit()
        {
            if (-1 == SleepMsFromEnv)
            {
                SleepMsFromEnv = 0;
                int d;
                // RESTOCK_TICK_MS is read only on the first call; a missing, non-numeric or
                // non-positive value leaves 0.
                if (Int32.TryParse(Environment.GetEnvironmentVariable("RESTOCK_TICK_MS"), out d) && d > 0)
                    SleepMsFromEnv = d;
            }
            if (SleepMsFromEnv == 0)
            {
                // NextDouble lies in [0, 1), so the rounded extra is 0 to 1000 and the sleep lasts
                // 1000 to 2000 ms; for example, 0.4567 gives 1457 ms.
                SleepMs(1000 + Convert.ToInt16(Math.Round(SystRnd.NextDouble() * 1000)));
            }
            else
            {
                SleepMs(SleepMsFromEnv);
            }
        }

        protected void SleepMs(int milliseconds)
        {
            Sleep(new TimeSpan(0, 0, 0, 0, milliseconds));
        }

        protected void SleepMinutes(int minutes)
        {
            Sleep(new TimeSpan(0, 0, minutes, 0, 0));
        }

        protected void SleepSeconds(int seconds)
        {
            Sleep(new TimeSpan(0, 0, 0, seconds, 0));
        }

        protected void SleepMilliseconds(int milliseconds)
        {
            Sleep(new TimeSpan(0, 0, 0, 0, milliseconds));
        }

        /// <summary>
        /// Throws with the given message when obj is null; for a non-nullable value type it never
        /// throws.
        /// </summary>
        protected void COND_IsNull<T>(T obj, string exceptionMessage)
        {
            if (obj == null)
            {
                throw new Exception(exceptionMessage);
            }
        }

        /// <summary>
        /// Applies the opposite check: it throws when obj is not null.
        /// </summary>
        protected void COND_IsNotNull<T>(T obj, string exceptionMessage)
        {
            if (obj != null)
            {
                throw new Exception(exceptionMessage);
            }
        }
    }
}
