/*
 * Locates the BEST back-office directory, first from environment variables and then by a search
 * seeded with that result. It derives the Z directory from that directory and sets Version to "*"
 * when a Z directory is found, then returns WorkerEnvironment__Ack.
 */
using System;
using Scout.Common14;

using Scout.Common14.BEST;

namespace Scout.Worker14.Jobs
{
using Environment = Scout.Common14.BEST.Environment;

   public class WorkerEnvironment__BEST_Base : Job
   {
      public Environment Environment { get { return Context.Environment.BEST; } }
   }

   [JobStatus("POSConfigSearch")]
   [JobOnException(typeof(WorkerEnvironment__Ack))]
   public class WorkerEnvironment__BEST_Search : WorkerEnvironment__BEST_Base
   {
      public override Type Do()
      {
         Environment.BackOfficeDirectoryFromEnvVars = Helper.FindBackOfficeDirectoryFromEnvVar();
         Environment.BackOfficeDirectory = Helper.FindBackOfficeDirectory(Environment.BackOfficeDirectoryFromEnvVars);
         Environment.ZDirectory = Helper.FindZDirectory(Environment.BackOfficeDirectory);

         if (Environment.ZDirectory != null)
            Environment.Version = "*";

         return typeof(WorkerEnvironment__Ack);
      }
   }
}
