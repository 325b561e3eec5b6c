/*
 * Runs the Micros adapter as a chain of jobs, where each Do returns the type of the job to run
 * next. Init chooses one of three modes from the configured proxy mode. It builds the shared
 * Context.MicrosApiClient for that mode and hands off to a loop job. The base class reads that
 * client as ApiClient, so Init must run before any loop job uses it. Tick and ProxyEmitter call
 * ApiClient.Tick and then return their own type. ProxyReceiver instead polls the AWS context for
 * inbound request files and uploads proxied responses under outbound keys.
 */
using System;
using System.Linq;
using Scout.Common14;

using Scout.Common14.Aws;
using Scout.Common14.Micros;

namespace Scout.Worker14.Jobs
{
   public class Micros_Scout_Base : Job
   {
      /// <summary>
      /// Reads Context.MicrosApiClient on each access, so it returns whatever client
      /// Micros_Scout_Init last assigned.
      /// </summary>
      public ApiClient ApiClient { get { return Context.MicrosApiClient; } }
   }

   [JobStatus("AdaptaterConnection")]
   public class Micros_Scout_Start : Micros_Scout_Base
   {
      public override Type Do()
      {
         return typeof(Micros_Scout_Init);
      }
   }

   [JobStatus("AdaptaterConnection")]
   public class Micros_Scout_Init : Micros_Scout_Base
   {
      public override Type Do()
      {
         // A missing mode, or any value other than "receiver" or "emitter", falls through to the
         // direct client and the Tick loop.
         if (Context.Environment.Micros.ProxyMode.IsRelevant())
         {
            if (Context.Environment.Micros.ProxyMode.Relevant() == "receiver")
            {
               // The receiver gets a host-only client, but its loop forwards requests through
               // HttpHelper.Proxy and does not call ApiClient.
               Context.MicrosApiClient = new ApiClient(Context.Environment.Micros.ServiceHost);

               return typeof(Micros_Scout_ProxyReceiver);
            }
            else if (Context.Environment.Micros.ProxyMode.Relevant() == "emitter")
            {
               // The emitter needs ProxyId to have a value.
               Context.MicrosApiClient = new ApiClient(Context.Environment.Micros.ServiceHost, Context.Environment.Micros.ProxyId.Value, Context.AwsContext.AwsHelper.AwsConfig);

               return typeof(Micros_Scout_ProxyEmitter);
            }
         }

         Context.MicrosApiClient = new ApiClient(Context.Environment.Micros.ServiceHost);

         return typeof(Micros_Scout_Tick);
      }
   }

   [JobStatus("AdaptaterConnected", UserStatus.Loop)]
   public class Micros_Scout_Tick : Micros_Scout_Base
   {
      public override Type Do()
      {
         ApiClient.Tick(Context.AwsContext, Context.AwsWorkspace);

         Type to = null;

         if (to == null)
         {
            // Sleeping before returning its own type sets the loop period: about one Tick call per
            // minute, plus however long Tick itself takes.
            SleepMinutes(1);

            to = typeof(Micros_Scout_Tick);
         }

         return to;
      }
   }

   [JobStatus("AdaptaterConnectedProxy", UserStatus.Loop)]
   public class Micros_Scout_ProxyReceiver : Micros_Scout_Base
   {
      public override Type Do()
      {
         Type to = null;

         try
         {
            AwsHelper awsHelper = Context.AwsContext.AwsHelper;

            // Only the newest inbound request, ordered by last write time, is looked at in a pass.
            var inbound = Context.AwsContext.List("inbound", ".microsrequest.json").OrderByDescending(x => x.LastWriteTimeUtc).FirstOrDefault();

            if (inbound != null)
            {
               // Swaps "inbound" for "outbound", then strips the bucket and context prefix. For
               // example, Bucket + ":\context/" + Id + "/inbound/a.microsrequest.json" becomes
               // "outbound/a.microsrequest.json". Replace changes every occurrence of "inbound" in
               // the name.
               string key = inbound.FullName.Replace("inbound", "outbound").Replace(awsHelper.Bucket + ":\\context/" + Context.AwsContext.Id + "/", String.Empty);

               // An existing outbound object means the request was already answered, so it is not
               // proxied again.
               if (!awsHelper.S3_Exists(key))
               {
                  var micros_request = awsHelper.S3_ReadJson(inbound);

                  var micros_response = HttpHelper.Proxy(micros_request);

                  awsHelper.S3_Upload(key, micros_response);
               }
            }
         }
         catch (Exception ex)
         {
            // On failure the error is traced and the loop restarts after the same short sleep.
            ex.Trace();
            SleepBit();
            to = typeof(Micros_Scout_ProxyReceiver);
         }

         if (to == null)
         {
            SleepBit();

            to = typeof(Micros_Scout_ProxyReceiver);
         }

         return to;
      }
   }

   [JobStatus("AdaptaterConnectedProxy", UserStatus.Loop)]
   public class Micros_Scout_ProxyEmitter : Micros_Scout_Base
   {
      public override Type Do()
      {
         ApiClient.Tick(Context.AwsContext, Context.AwsWorkspace);

         Type to = null;

         if (to == null)
         {
            SleepBit();

            to = typeof(Micros_Scout_ProxyEmitter);
         }

         return to;
      }
   }

   [JobStatus("AdaptaterDisconnection")]
   public class Micros_Scout_End : Micros_Scout_Base
   {
      public override Type Do()
      {
         return typeof(Terminate_Start);
      }
   }
}
