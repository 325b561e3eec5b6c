/*
 * Closes the generic job base over this worker's Job, JobWorker and JobContext types.
 */
using W32 = Scout.Common14;

namespace Scout.Worker14.Jobs
{
    public class Job : W32.Job<Job, JobWorker, JobContext>
    {
    }
}
