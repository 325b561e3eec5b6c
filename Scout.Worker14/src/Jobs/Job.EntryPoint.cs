/*
 * Chains the worker's start-up steps as jobs: each Do returns the type of the step that follows,
 * and the steps share state through Context. The path runs from the piping pair to
 * WorkerConfig_Start, which fills in a missing Scout id and applies a mirror-table request. It
 * then enters the minimum-requirements checks, which either continue to AwsContext_Start or wait
 * 15 minutes and loop back to the TLS test. A separate directives chain downloads directives.json
 * into Context.AwsDirectives and then hands over to AwsWorkspace_Start. The JobStatus attribute
 * labels each step, and the incompatible-TLS step also passes an error status.
 */
using System.Diagnostics;
using Scout.Common14;
using sc = Scout.Common14;
using W32 = Scout.Common14;

namespace Scout.Worker14.Jobs
{
    [JobStatus("StartingAdapter")]
    public class Piping_Start : Job
    {
        /// <summary>
        /// Static, so it is shared by every Piping_Start instance for the life of the process: only
        /// the first Do call waits 2000 ms, and later passes go straight on to Piping_End.
        /// </summary>
        static bool firstAttempt = true;

        public override System.Type Do()
        {
            if (firstAttempt == true)
            {
                firstAttempt = false;

                // let adapter init first
                SleepMs(2000);
            }

            return typeof(Piping_End);
        }
    }

    [JobStatus("StartingAdapter")]
    public class Piping_End : Job
    {
        public override System.Type Do()
        {
            return typeof(WorkerConfig_Start);
        }
    }

    /// <summary>
    /// A first run gets its Scout id (and the Aws template when none is set), and the mirror-table
    /// folder the tray app asks for is taken once ("" clears it).
    /// </summary>
    [JobStatus("StartingAdapter")]
    public class WorkerConfig_Start : Job
    {
        public override System.Type Do()
        {
            // A null Id marks a first run. Only Id and Date are copied from the fresh config that
            // New builds. The Aws section is replaced as a whole, and only when it has no Bucket,
            // so a bucket that is already set survives.
            if (Context.Config.Scout.Id == null)
            {
                var initial = Context.Config.New();
                Context.Config.Scout.Id = initial.Scout.Id;
                Context.Config.Scout.Date = initial.Scout.Date;
                if (Context.Config.Aws.Bucket == null)
                {
                    Context.Config.Aws = initial.Aws;
                }
                Context.Config.Save();
            }

            var mirrorTable = Context.MirrorTableRequest?.Path;
            // Comparing with LastMirrorTableAttempted applies each distinct path once, so the same
            // request seen on a later pass is skipped. A null request or a null path changes
            // nothing.
            if (mirrorTable != null && mirrorTable != Context.LastMirrorTableAttempted)
            {
                Context.LastMirrorTableAttempted = mirrorTable;
                // Any path that fails IsRelevant stores null rather than keeping the previous
                // folder.
                Context.Config.Scout.Courtesy = mirrorTable.IsRelevant() ? mirrorTable : null;
                Context.Config.Save();
            }

            return typeof(MinRequirements_Start);
        }
    }

    [JobStatus("MinRequirements_CompatibilityCheck")]
    public class MinRequirements_Start : Job
    {
        public override System.Type Do()
        {
            return typeof(MinRequirements__CompatibilityCheck_TLS);
        }
    }

    [JobStatus("MinRequirements_CompatibilityCheck")]
    public class MinRequirements__CompatibilityCheck_TLS : Job
    {
        public override System.Type Do()
        {
            // Collects each probe result in order, so the whole sequence can be traced if the
            // check fails; on success the array is dropped without being logged.
            var details = new Newtonsoft.Json.Linq.JArray();
            details.Add(Scout.Common14.TLSHelper.TestNet());
            details.Add(Scout.Common14.TLSHelper.TestTLS12_S3Bucket());

            // Let see if we are compatible
            if (Scout.Common14.TLSHelper.ISAWSAtLeastTLS12)
            {
                return typeof(MinRequirements__Compatible);
            }
            else
            {
                // Let's try forcing Tls 1.2 and otherwise.

                details.Add(Scout.Common14.TLSHelper.TestNet());

                // The TestNet calls on either side of SetTLS show the state before and after
                // forcing Tls12 in the traced output. This pass still ends in
                // MinRequirements_IncompatibleTLS whatever those results say.
                details.Add(Scout.Common14.TLSHelper.SetTLS(System.Net.SecurityProtocolType.Tls12));

                details.Add(Scout.Common14.TLSHelper.TestNet());

                Trace.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(details, Newtonsoft.Json.Formatting.Indented));

                return typeof(MinRequirements_IncompatibleTLS);
            }
        }
    }

    [JobStatus("MinRequirements_CompatibilityCheck")]
    public class MinRequirements__Compatible : Job
    {
        public override System.Type Do()
        {
            return typeof(MinRequirements_End);
        }
    }

    [JobStatus("MinRequirements_CompatibilityCheck")]
    public class MinRequirements_End : Job
    {
        public override System.Type Do()
        {
            return typeof(AwsContext_Start);
        }
    }

    [JobStatus(sc.UserStatus.Error, "MinRequirements_IncompatibleTLS")]
    public class MinRequirements_IncompatibleTLS : Job
    {
        public override System.Type Do()
        {
            // Waits 900,000 ms and then reruns the TLS check, so an incompatible machine retries
            // every 15 minutes with no retry limit in this loop.
            SleepMs(15 * 60 * 1000); /*15min*/
            return typeof(MinRequirements__CompatibilityCheck_TLS);
        }
    }

    [JobStatus("AwsDirectivesStart")]
    public class AwsDirectives_Start : Job
    {
        public override System.Type Do()
        {
            return typeof(AwsDirectives__Fetch);
        }
    }

    [JobStatus("AwsDirectivesFetch")]
    public class AwsDirectives__Fetch : Job
    {
        const string DirectivesFileName = "directives.json";

        public override System.Type Do()
        {
            var lastDirectives = Context.AwsContext.AwsHelper.S3_Download<AwsDirectives>(DirectivesFileName, new W32.Aws.AwsHelperS3Download2ObjectConfig { 
                Facultative = true
            });
            // Whatever the facultative download returns replaces any directives stored by an
            // earlier pass.
            Context.AwsDirectives = lastDirectives;
            return typeof(AwsDirectives__Digest);
        }
    }

    [JobStatus("AwsDirectivesDigest")]
    public class AwsDirectives__Digest : Job
    {
        public override System.Type Do()
        {
            return typeof(AwsDirectives_End);
        }
    }

    [JobStatus("AwsDirectivesDone")]
    public class AwsDirectives_End : Job
    {
        public override System.Type Do()
        {
            return typeof(AwsWorkspace_Start);
        }
    }
}
