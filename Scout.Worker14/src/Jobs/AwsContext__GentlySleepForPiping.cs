/*
 * Pairs this scout with a context through three jobs, each returning the type of the job to run
 * next. The start job adopts a newly requested context id, saving it to config, then tries to
 * authorize and lock it and moves on to directives if both succeed. With no id configured it first
 * pauses once, then joins the waiting job, which sleeps in a loop until a request arrives for an
 * id other than the last failed one and then restarts the start job. LastContextAttempted is the
 * shared state that stops a failed id from being retried.
 */
using System;

using Scout.Common14;

namespace Scout.Worker14.Jobs
{
    /// <summary>
    /// Takes the context the tray app asks for, then binds to the configured one when it is
    /// authorized and locked for this scout; otherwise waits for another key.
    /// </summary>
    [JobStatus("PairingKeyConfiguration")]
    public class AwsContext_Start : Job
    {
        public override Type Do()
        {
            var requested = Context.ContextRequest?.Context;
            // Skipping the last attempted id keeps a request that already failed from being saved
            // and retried again.
            if (requested != null && requested != Context.Config.Context.Id && requested != Context.LastContextAttempted)
            {
                Context.Config.Context.Id = requested;
                Context.Config.Save();
            }

            if (Context.Config.Context.Id == null)
            {
                return typeof(AwsContext__GentlySleepForPiping);
            }

            var awsContext = new AwsContext(Context.Config.Context.Id.Value, Context.Config.Aws);
            // Lock is only called once Authorized returns true, because && stops at the first
            // false.
            if (awsContext.Authorized() && awsContext.Lock(Context.Config.Scout.Id.Value))
            {
                Context.AwsContext = awsContext;
                return typeof(AwsDirectives_Start);
            }

            Context.LastContextAttempted = Context.Config.Context.Id;
            return typeof(AwsContext__WaitForContext);
        }
    }

    [JobStatus("PairingKeyConfiguration", CanConfigure = true)]
    public class AwsContext__WaitForContext : Job
    {
        public override Type Do()
        {
            var requested = Context.ContextRequest?.Context;
            if (requested != null && requested != Context.LastContextAttempted)
            {
                Context.Config.Context.Id = requested;
                Context.Config.Save();
                return typeof(AwsContext_Start);
            }

            SleepBit();
            return typeof(AwsContext__WaitForContext);
        }
    }

    [JobStatus("PairingKeyConfiguration")]
    public class AwsContext__GentlySleepForPiping : Job
    {
        /// <summary>
        /// Being static, the 2000 ms pause happens once per process rather than once per job
        /// instance; later visits go straight to waiting.
        /// </summary>
        static bool firstAttempt = true;
        public override Type Do()
        {
            if (firstAttempt)
            {
                firstAttempt = false;
                SleepMs(2000);
                return typeof(AwsContext__GentlySleepForPiping);
            }
            return typeof(AwsContext__WaitForContext);
        }
    }
}
