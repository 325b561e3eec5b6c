/*
 * Drives a chain of jobs for one worker and declares the attributes that job classes carry. Run
 * creates each job from its type, gives it the worker and the shared context, and runs it. It then
 * reads the job's Next to pick the type that follows.
 */
using System;
using System.Diagnostics;

namespace Scout.Common14
{
    /// <summary>
    /// Runs a chain of jobs: each job's Do returns the type of the next job, and null ends the chain.
    /// </summary>
    public class JobWorker<TJob, TJobWorker, TJobContext> where TJob : Job<TJob, TJobWorker, TJobContext>, new() where TJobWorker : JobWorker<TJob, TJobWorker, TJobContext>, new() where TJobContext : JobContext<TJob, TJobWorker, TJobContext>, new()
    {
        public TJob CurrentJob { get; private set; }
        public TJobContext Context { get; set; }

        public JobWorker()
        {
            // Each worker has one context, with a fresh Id and a UTC start date. Every job in the
            // chain gets this same object, so jobs can pass state through it.
            Context = new TJobContext { Worker = (TJobWorker)this, Id = Guid.NewGuid(), Date = DateTime.UtcNow };
        }

        /// <summary>
        /// Blocks until a job returns no next type.
        /// </summary>
        public void Run(Type start)
        {
            // The condition is checked after each job, so a job whose Next stays null ends Run.
            // Activator needs each type in the chain to have a public parameterless constructor.
            for (var next = start; next != null; next = CurrentJob.Next)
            {
                Trace.IndentLevel = (int)JobWorkerTraceIndents.Job;
                Trace.WriteLine(string.Format("{0:o} {1}", DateTime.UtcNow, next.Name));
                var job = (TJob)Activator.CreateInstance(next);
                job.Worker = (TJobWorker)this;
                job.Context = Context;
                CurrentJob = job;
                job.Execute(null);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class JobStatusAttribute : Attribute
    {
        public string Status { get; private set; }
        public UserStatus? MetaStatus { get; private set; }
        public bool CanConfigure { get; set; }

        public JobStatusAttribute(string status)
        {
            Status = status;
        }

        public JobStatusAttribute(string status, UserStatus metaStatus) : this(status)
        {
            MetaStatus = metaStatus;
        }

        /// <summary>
        /// Takes the same two values in the other order and forwards them, so either order sets
        /// Status and MetaStatus.
        /// </summary>
        public JobStatusAttribute(UserStatus metaStatus, string status) : this(status, metaStatus)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class JobOnExceptionAttribute : Attribute
    {
        public Type Next { get; private set; }

        public JobOnExceptionAttribute(Type next)
        {
            Next = next;
        }
    }
}
