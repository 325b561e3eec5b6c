/*
 * Uses AWS directives to check whether the POS is "Oracle Hospitality Simphony". If it is,
 * Context.Environment.Micros is replaced with an environment spawned from the directive's version
 * and settings, and the chain goes to WorkerEnvironment__Ack. Otherwise, or if anything throws, it
 * continues to WorkerEnvironment__BEST_Search.
 */
using System;

using Scout.Common14;

using Scout.Common14.Micros;

namespace Scout.Worker14.Jobs
{
using Environment = Scout.Common14.Micros.Environment;

   public class WorkerEnvironment__Micros_Base : Job
   {
      public Environment Environment { get { return Context.Environment.Micros; } }
   }

   [JobStatus("POSConfigSearch")]
   [JobOnException(typeof(WorkerEnvironment__Ack))]
   public class WorkerEnvironment__Micros_PipeDirectives : WorkerEnvironment__Micros_Base
   {
      public override Type Do()
      {
         try
         {
            var directives = Context.AwsDirectives;

            // Checks each level for null before reading the name, which must match exactly,
            // including case.
            if (directives != null && directives.POS != null && directives.POS.Info != null && directives.POS.Info.Name == "Oracle Hospitality Simphony")
            {
               Context.Environment.Micros = Environment.Spawn(directives.POS.Info.Version, directives.POS.Settings);

               return typeof(WorkerEnvironment__Ack);
            }
         }
         catch (Exception)
         {
         }

         return typeof(WorkerEnvironment__BEST_Search);
      }
   }
}
