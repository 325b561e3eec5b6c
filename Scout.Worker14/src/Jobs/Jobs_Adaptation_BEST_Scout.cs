/*
 * Drives a BEST connection as chained jobs, each Do returning the type of the next step. Start
 * hands to Init, Init builds the API client from the BEST Z directory and stores it on Context,
 * and Tick polls through that client in a loop that repeats itself. End hands over to
 * Terminate_Start.
 */
using System;
using Scout.Common14;

using Scout.Common14.Aws;
using Scout.Common14.BEST;

namespace Scout.Worker14.Jobs
{
   public class BEST_Scout_Base : Job
   {
      /// <summary>
      /// Reads Context on each access, so it holds no client until Init has assigned one.
      /// </summary>
      public ApiClient ApiClient { get { return Context.BESTApiClient; } }
   }

   [JobStatus("AdaptaterConnection")]
   public class BEST_Scout_Start : BEST_Scout_Base
   {
      public override Type Do()
      {
         return typeof(BEST_Scout_Init);
      }
   }

   [JobStatus("AdaptaterConnection")]
   public class BEST_Scout_Init : BEST_Scout_Base
   {
      public override Type Do()
      {
         Context.BESTApiClient = new ApiClient(Context.Environment.BEST.ZDirectory);

         return typeof(BEST_Scout_Tick);
      }
   }

   [JobStatus("AdaptaterConnected", UserStatus.Loop)]
   public class BEST_Scout_Tick : BEST_Scout_Base
   {
      public override Type Do()
      {
         // Tick may return the next delay in seconds; null falls back to 60.
         int? delay = ApiClient.Tick(Context.AwsContext, Context.AwsWorkspace);

         // Because to starts as null, every pass sleeps and queues Tick again, and this Do never
         // returns another step.
         Type to = null;

         if (to == null)
         {
            SleepSeconds(delay.HasValue ? delay.GetValueOrDefault() : 60);

            to = typeof(BEST_Scout_Tick);
         }

         return to;
      }
   }

   [JobStatus("AdaptaterDisconnection")]
   public class BEST_Scout_End : BEST_Scout_Base
   {
      public override Type Do()
      {
         return typeof(Terminate_Start);
      }
   }
}
