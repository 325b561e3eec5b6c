/*
 * Records the Veloce back-office process information in Context.Environment.Veloce, then moves on
 * to WorkerEnvironment__Posi_FindThings, the same type its JobOnException attribute names.
 */
using System;

using Scout.Common14;

using Scout.Common14.Veloce;

namespace Scout.Worker14.Jobs
{
using Environment = Scout.Common14.Veloce.Environment;

   public class WorkerEnvironment__Veloce_Base : Job
   {
      public Environment Environment { get { return Context.Environment.Veloce; } }
   }

   [JobStatus("EnvironmentAnalysis")]
   [JobOnException(typeof(WorkerEnvironment__Posi_FindThings))]
   public class WorkerEnvironment__Veloce_FindBackOfficeProcessInfo : WorkerEnvironment__Veloce_Base
   {
      public override Type Do()
      {
         Environment.BackOfficeProcessInfo = Helper.FindBackOfficeProcessInfo();

         return typeof(WorkerEnvironment__Posi_FindThings);
      }
   }
}
