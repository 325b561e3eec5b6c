/*
 * Shuts down the POSitouch adapter. Every started scout whose directory exists, and every file
 * watcher, is told to stop. A tick job then checks again every 500 ms until none report started,
 * and the chain moves on to termination.
 */
using System;
using System.Linq;
using Scout.Common14;
using Scout.Worker14.Scouting;

namespace Scout.Worker14.Jobs
{
	[JobStatus("AdaptaterDisconnection", UserStatus.AdaptaterConnected)]
	public class POSitouch_Scout__StopWatcher: Job
	{
		public override Type Do()
		{
			// A scout whose directory has disappeared is skipped here and also ignored by the wait
			// below, so it cannot hold up shutdown.
			Context
				.Scouts
				.Where(x => x.Config.Directory.Exists)
				.Where(x => x.IsStarted)
				.ToList()
				.ForEach(x => x.Stop());
			
			Context
				.FileWatchers
				.ForEach(x => x.Stop());
			
			return typeof (POSitouch_Scout__WaitForStopped_Tick);
		}
	}
	
	[JobStatus("AdaptaterDisconnection", UserStatus.AdaptaterConnected)]
	public class POSitouch_Scout__WaitForStopped_Tick: Job
	{
		public override Type Do()
		{
			var waiting = false;

			var scouts = Context
				.Scouts
				.Where(x => x.Config.Directory.Exists)
				.Where(x => x.IsStarted);

			if (waiting || scouts.Any() || Context.FileWatchers.Any(x => x.Started))
			{
				SleepMs(500);
				return typeof (POSitouch_Scout__WaitForStopped_Tick);
			}
			
			return typeof (POSitouch_Scout_End);
		}
	}
	
	[JobStatus("AdaptaterDisconnection")]
	public class POSitouch_Scout_End: Job
	{
		public override Type Do()
			=> typeof(Terminate_Start);
	}
}
