/*
 * Sets up and runs the POSitouch scout. Instantiate registers one CheckScout on the inbound
 * directory for *.xml files, plus an optional watcher on the back-office config file. Adapt and
 * Sync then run once for each scout before Tick starts looping. On each pass Tick routes to Start
 * for startable stopped scouts or unstarted watchers, and to ResetWatcher for scouts holding an
 * exception. It routes to StopWatcher when a scout's date is before today or the config file
 * really changed. Context.Scouts and Context.FileWatchers are the shared state these jobs read and
 * change.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Scout.Common14;

using Scout.Worker14.Scouting;
using Scout.Worker14.Scouting.POSitouch;

namespace Scout.Worker14.Jobs
{
   [JobStatus("AdaptaterConnection")]
   public class POSitouch_Scout_Start : Job
   {
      public override System.Type Do()
      {
         return typeof(POSitouch_Scout__Instantiate);
      }
   }

   [JobStatus("AdaptaterConnection")]
   public class POSitouch_Scout__Instantiate : Job
   {
      public override System.Type Do()
      {
         // A configured deleteAfter is used as is; it is inferred from the inbound directory only
         // when unset.
         var deleteAfter = Context.Config.Scout.deleteAfter;

         if (deleteAfter.HasValue == false)
         {
            // The path comparison ignores case. DeleteAfter defaults to true only when the inbound
            // directory is the POSitouch default; a custom directory gives false.
            if (string.Equals(Context.Environment.POSitouch.InboundDirectory.FullName, Scout.Common14.POSitouch.Constants.DefaultInboundDirectory.FullName, StringComparison.InvariantCultureIgnoreCase))
            {
               deleteAfter = true;
            }
            else
            {
               deleteAfter = false;
            }
         }

         // Scouts is appended to, not cleared, so each run of Instantiate adds another scout.
         Context.Scouts.Add(new CheckScout(new ScoutConfig()
         {
            Id = Context.Config.Scout.Id,
            Date = Context.Config.Scout.Date,

            Courtesy = null,

            Directory = Context.Environment.POSitouch.InboundDirectory,
            Pattern = "*.xml",
            UseCopy = false,
            DeleteAfter = deleteAfter
         }, Context.Config.Save, Context.AwsContext, Context.AwsWorkspace));

         Context.FileWatchers.Clear();

         // With no config file, no watcher is added to FileWatchers. Tick only checks dirtiness
         // when the Context field is non-null.
         if (Context.Environment.POSitouch.BackOfficeConfigFile != null)
         {
            Context.POSitouch_BackOfficeConfigFileWatcher = new Win32FileWriteWatcher(Context.Environment.POSitouch.BackOfficeConfigFile.FullName);
            Context.FileWatchers.Add(Context.POSitouch_BackOfficeConfigFileWatcher);
         }

         return typeof(POSitouch_Scout__Adapt);
      }
   }

   [JobStatus("AdaptaterConnected", UserStatus.Loop)]
   public class POSitouch_Scout__Adapt : Job
   {
      public override Type Do()
      {
         foreach (var scout in Context.Scouts)
         {
            scout.Adapt(Context.Environment, Context, Context.AwsWorkspace.AwsHelper);
         }

         // Uploads the environment only after every scout has adapted it.
         Context.AwsWorkspace.Upload("environment_afterscoutsadaptation.json", Context.Environment);

         return typeof(POSitouch_Scout__Sync);
      }
   }

   [JobStatus("AdaptaterConnected", UserStatus.Loop)]
   public class POSitouch_Scout__Sync : Job
   {
      public override Type Do()
      {
         foreach (var scout in Context.Scouts)
         {
            scout.Sync(Context, Context.AwsWorkspace.AwsHelper);
         }

         return typeof(POSitouch_Scout__Tick);
      }
   }

   [JobStatus("AdaptaterConnected", UserStatus.Loop)]
   public class POSitouch_Scout__Tick : Job
   {
      public override Type Do()
      {
         Type dest = null;
         List<IScout> s = Context.Scouts;
         List<Win32FileWriteWatcher> fws = Context.FileWatchers;

         // The branches are ordered by priority: start, then reset on exception, then the date
         // check. For example, a startable scout that is stopped and dated yesterday goes to Start
         // first.
         if (s.Any(x => { return x.IsStarted == false && x.CanStart == true; }) || fws.Any(x => { return x.Started == false; }))
         {
            dest = typeof(POSitouch_Scout__Start);
         }
         else if (s.Any(x => { return x.HasException == true; }))
         {
            dest = typeof(POSitouch_Scout__ResetWatcher);
         }
         else
         {
            // Compares dates only, so a scout dated yesterday triggers StopWatcher once the local
            // date has moved past its date.
            if (s.Any(x => { return x.Date < DateTime.Now.Date; }))
            {
               dest = typeof(POSitouch_Scout__StopWatcher);
            }
         }

         // Evaluated after the branches above and overrides them, so a real config change always
         // leads to StopWatcher.
         if (Context.POSitouch_BackOfficeConfigFileWatcher != null && Context.POSitouch_BackOfficeConfigFileWatcher.Dirty)
         {
            if (Context.Environment.POSitouch.IsBackOfficeConfigDataDirtyAgainstFile())
            {
               dest = typeof(POSitouch_Scout__StopWatcher);
            }
            else
            {
               Context.POSitouch_BackOfficeConfigFileWatcher.Dirty = false;
            }
         }

         if (dest == null)
         {
            SleepBit();

            dest = typeof(POSitouch_Scout__Tick);
         }

         return dest;
      }
   }

   [JobStatus("AdaptaterConnected", UserStatus.Loop)]
   public class POSitouch_Scout__Start : Job
   {
      public override System.Type Do()
      {
         // Only scouts that can start and are not started get Start, while every file watcher is
         // started regardless of its state.
         foreach (var scout in Context.Scouts.Where(x => { return x.CanStart == true; }).Where(x => { return x.IsStarted == false; }))
         {
            scout.Start();
         }

         Context.FileWatchers.ForEach(x =>
         {
            x.Start();

         });

         return typeof(POSitouch_Scout__Tick);
      }
   }

   [JobStatus("AdaptaterConnected", UserStatus.Loop)]
   public class POSitouch_Scout__ResetWatcher : Job
   {
      public override System.Type Do()
      {
         // Scouts whose directory does not exist are not reset and keep their exception state.
         foreach (var scout in Context.Scouts.Where(x => { return x.Config.Directory.Exists == true; }).Where(x => { return x.HasException == true; }))
         {
            scout.Reset();
         }

         return typeof(POSitouch_Scout__Tick);
      }
   }
}
