namespace Scout.Common14
{
    /// <summary>
    /// A program's worker: its config, and the job worker that runs its chain from TStartJob.
    /// </summary>
    public class JobWorkerWorker<TConfig, TJob, TJobWorker, TJobContext, TStartJob> where TConfig : WorkerConfig, new() where TJob : Job<TJob, TJobWorker, TJobContext>, new() where TJobWorker : JobWorker<TJob, TJobWorker, TJobContext>, new() where TJobContext : JobContext<TJob, TJobWorker, TJobContext>, new() where TStartJob : TJob
    {
        public TConfig Config { get; set; }
        public TJobWorker JobWorker { get; private set; } = new TJobWorker();

        /// <summary>
        /// Blocks until the chain ends.
        /// </summary>
        public virtual void Start()
        {
            JobWorker.Run(typeof(TStartJob));
        }
    }
}
