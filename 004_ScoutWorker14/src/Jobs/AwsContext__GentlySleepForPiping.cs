using System;

using Scout.Common14;

namespace Scout.Worker14.Jobs
{
    [JobStatus("PairingKeyConfiguration")]
    public class AwsContext__GentlySleepForPiping : Job
    {
        /// <summary>
        /// Static, so the pause happens once per process, not once per job instance.
        /// </summary>
        static bool firstAttempt = true;
        public override Type Do()
        {
            if (firstAttempt)
            {
                firstAttempt = false;
                SleepMs(2000);
                // Returning its own type reruns this step, which then proceeds to
                // AwsContext__WaitForContext.
                return typeof(AwsContext__GentlySleepForPiping);
            }
            return typeof(AwsContext__WaitForContext);
        }
    }
}
