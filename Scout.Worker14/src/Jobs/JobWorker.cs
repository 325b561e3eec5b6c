/*
 * Closes the generic job worker over this worker's Job, JobWorker and JobContext types.
 */
using w = Scout.Common14;

namespace Scout.Worker14.Jobs
{
    public class JobWorker : w.JobWorker<Job, JobWorker, JobContext>
    {
    }
}
