/*
 * Watches the POSitouch back-office config file for writes and ends the chain once the file no
 * longer matches the loaded config data. Instantiate resets the shared Context.FileWatchers list
 * to a single watcher, which is also stored in Context.POSitouch_BackOfficeConfigFileWatcher. Tick
 * then loops and sends control to Start whenever any watcher is not started. A real change sends
 * control to Stop. WaitForStopped then polls every 500 ms until no watcher reports Started, and
 * finally End passes control to Terminate_Start.
 */
using System.Linq;
using Scout.Common14;

using Scout.Common14.Aws;

namespace Scout.Worker14.Jobs
{
   [JobStatus("POSitouchGuidelines")]
   public class POSitouch_Guidelines_Start : Job
   {
      public override System.Type Do()
      {
         return typeof(POSitouch_Guidelines__Instantiate);
      }
   }

   [JobStatus("POSitouchGuidelines")]
   public class POSitouch_Guidelines__Instantiate : Job
   {
      public override System.Type Do()
      {
         // Clearing first drops watchers left from an earlier run, so Start and Stop act on the
         // watcher added here.
         Context.FileWatchers.Clear();

         // BackOfficeConfigFile is dereferenced without a null check, so this path expects it to
         // be set.
         Context.POSitouch_BackOfficeConfigFileWatcher = new Win32FileWriteWatcher(Context.Environment.POSitouch.BackOfficeConfigFile.FullName);
         Context.FileWatchers.Add(Context.POSitouch_BackOfficeConfigFileWatcher);

         return typeof(POSitouch_Guidelines__Tick);
      }
   }

   [JobStatus("POSitouchGuidelines", UserStatus.Loop)]
   public class POSitouch_Guidelines__Tick : Job
   {
      public override System.Type Do()
      {
         System.Type dest = null;

         if (Context.FileWatchers.Any(x => { return x.Started == false; }))
         {
            dest = typeof(POSitouch_Guidelines__Start);
         }

         // Runs after the start check and can overwrite its result, so a real config change takes
         // priority over restarting watchers.
         if (Context.POSitouch_BackOfficeConfigFileWatcher.Dirty == true)
         {
            if (Context.Environment.POSitouch.IsBackOfficeConfigDataDirtyAgainstFile())
            {
               dest = typeof(POSitouch_Guidelines__Stop);
            }
            else
            {
               // A write that leaves the data equal just clears the flag, so no new comparison
               // happens until the next write marks it dirty.
               Context.POSitouch_BackOfficeConfigFileWatcher.Dirty = false;
            }
         }

         if (dest == null)
         {
            SleepBit();

            dest = typeof(POSitouch_Guidelines__Tick);
         }

         return dest;
      }

      static System.Random Rnd = new System.Random();
   }

   [JobStatus("POSitouchGuidelines", UserStatus.Loop)]
   public class POSitouch_Guidelines__Start : Job
   {
      public override System.Type Do()
      {
         Context.FileWatchers.ForEach(x => { x.Start(); });

         return typeof(POSitouch_Guidelines__Tick);
      }
   }

   [JobStatus("POSitouchGuidelines", UserStatus.Loop)]
   public class POSitouch_Guidelines__Stop : Job
   {
      public override System.Type Do()
      {
         Context.FileWatchers.ForEach(x => { x.Stop(); });

         return typeof(POSitouch_Guidelines__WaitForStopped_Tick);
      }
   }

   [JobStatus("POSitouchGuidelines", UserStatus.Loop)]
   public class POSitouch_Guidelines__WaitForStopped_Tick : Job
   {
      public override System.Type Do()
      {
         if (Context.FileWatchers.Any(x => { return x.Started == true; }))
         {
            SleepMs(500);

            return typeof(POSitouch_Guidelines__WaitForStopped_Tick);
         }

         return typeof(POSitouch_Guidelines_End);
      }
   }

   [JobStatus("POSitouchGuidelines")]
   public class POSitouch_Guidelines_End : Job
   {
      public override System.Type Do()
      {
         return typeof(Terminate_Start);
      }
   }
}
