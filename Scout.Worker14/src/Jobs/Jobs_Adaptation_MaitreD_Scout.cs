/*
 * Runs the MaitreD adaptation loop. An archive scout for zip files and a breadcrumb scout for
 * floor-interface XML files are built, along with write watchers on two configuration files, and
 * every scout is then adapted and synced once. A tick job then polls, routing to the start, reset
 * or stop jobs, or sleeps and queues itself again. Stopping waits in 500 ms steps until no scout
 * with an existing directory and no watcher reports started, and then moves to termination. All of
 * these jobs read and change the same Scouts and FileWatchers lists on Context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scout.Common14;
using Scout.Common14.Aws;
using Scout.Common14.MaitreD;
using Scout.Worker14.Scouting;
using Scout.Worker14.Scouting.MaitreD;

namespace Scout.Worker14.Jobs
{
	[JobStatus("AdaptaterConnection")]
	public class MaitreD_Scout_Start: Job
	{
		public override Type Do()
			=> typeof (MaitreD_Scout__Instantiate);
	}
	
	[JobStatus("AdaptaterConnection")]
	public class MaitreD_Scout__Instantiate: Job
	{
		public override Type Do()
		{
			// The archive scout copies zips without deleting them, has no courtesy value, and gets
			// Context.Config.Save as its callback, so that callback saves the config unchanged.
			Context
				.Scouts
				.Add(
					new ArchiveScout(
						new ScoutConfig
						{
							Id = Context.Config.Scout.Id,
							Date = Context.Config.Scout.Date,
							Courtesy = null,
							Directory = Context.Environment.MaitreD.ArchiveDirectory,
							Pattern = "*.zip",
							UseCopy = true,
							DeleteAfter = false,
						},
						Context.Config.Save,
						Context.AwsContext,
						Context.AwsWorkspace
					)
				);

			// The breadcrumb scout starts from the saved courtesy. Its callback copies the
			// courtesy of the last BreadcrumbScout in Context.Scouts back into the config before
			// saving, so if there are several, the one added last wins.
			Context
				.Scouts
				.Add(
					new BreadcrumbScout(
						new ScoutConfig
						{
							Id = Context.Config.Scout.Id,
							Date = Context.Config.Scout.Date,
							Courtesy = Context.Config.Scout.Courtesy,
							Directory = Context.Environment.MaitreD.FloorInterfaceDirectory,
							Pattern = "*.xml",
							UseCopy = true,
							DeleteAfter = false,
						},
						() => { Context.Config.Scout.Courtesy = Context.Scouts.OfType<BreadcrumbScout>().Last().Config.Courtesy; Context.Config.Save(); },
						Context.AwsContext,
						Context.AwsWorkspace
					)
				);
			
			// Clearing first leaves the list holding exactly the two watchers created below,
			// whatever it held before.
			Context.FileWatchers.Clear();
			
			// Each watcher is kept in its own Context property for Tick's dirty checks, and also
			// in FileWatchers for starting and stopping them all together.
			Context
				.BackOfficeConfigFileWatcher = new Win32FileWriteWatcher(
					Context.Environment.MaitreD.BackOfficeConfigFile.FullName
				);
			Context.FileWatchers.Add(Context.BackOfficeConfigFileWatcher);

			Context
				.TableManagementConfigFileWatcher = new Win32FileWriteWatcher(
					Context.Environment.MaitreD.TableManagementConfigFile.FullName
				);
			Context.FileWatchers.Add(Context.TableManagementConfigFileWatcher);
			

			return typeof (MaitreD_Scout__Adapt);
		}
	}

	[JobStatus("AdaptaterConnected", UserStatus.AdaptaterConnected)]
	public class MaitreD_Scout__Adapt: Job
	{
		public override Type Do()
		{
			foreach (var scout in Context.Scouts)
			{
				scout
					.Adapt(
						Context.Environment,
						Context,
						Context.AwsWorkspace.AwsHelper
					);
			}
			
			// The snapshot is uploaded only after every scout's Adapt has run, because Adapt
			// receives the same Environment.
			Context.AwsWorkspace.Upload("environment_afterscoutsadaptation.json", Context.Environment);
			return typeof (MaitreD_Scout__Sync);
		}
	}

	[JobStatus("AdaptaterConnected", UserStatus.AdaptaterConnected)]
	public class MaitreD_Scout__Sync: Job
	{
		public override Type Do()
		{
			// Sync runs once per scout, one after another, and only after every Adapt call has
			// finished.
			foreach (var scout in Context.Scouts)
			{
				scout
					.Sync(
						Context,
						Context.AwsWorkspace.AwsHelper
					);
			}
			
			return typeof (MaitreD_Scout__Tick);
		}
	}

	[JobStatus("AdaptaterConnected", UserStatus.AdaptaterConnected)]
	public class MaitreD_Scout__Tick: Job
	{
		public override Type Do()
		{
			Type dest = null;
			var scouts = Context.Scouts;
			var watchers = Context.FileWatchers;
			
			// The rules are checked in priority order: a startable scout or an unstarted watcher
			// first, then scout exceptions, then a scout dated before today, which stops the
			// adapter. A scout whose Date is null never matches the last rule, because a lifted
			// comparison with null is false. Example: a scout dated yesterday, with no exception
			// and everything started, goes to StopWatcher.
			if (scouts.Any(x => !x.IsStarted && x.CanStart) || watchers.Any(x => !x.Started))
			{
				dest = typeof (MaitreD_Scout__Start);
			}
			else if (scouts.Any(x => x.HasException))
			{
				dest = typeof (MaitreD_Scout__ResetWatcher);
			}
			else if (scouts.Any(x => x.Date < DateTime.Now.Date))
			{
				dest = typeof (MaitreD_Scout__StopWatcher);
			}

			// The config files are checked only when no earlier rule chose a job. The dirty flag
			// alone is not enough: the stored data is compared against the file for the three Path
			// keys, and only a difference there stops the adapter.
			if (dest == null && Context.BackOfficeConfigFileWatcher != null && Context.BackOfficeConfigFileWatcher.Dirty)
			{
				if (Context.Environment.MaitreD.BackOfficeConfigData.IsDirtyAgainst(
					Context.Environment.MaitreD.BackOfficeConfigFile.FullName,
					new List<Entry> {
						new Entry { Section = "Path", Key = "PathProgram" },
						new Entry { Section = "Path", Key = "PathData" },
						new Entry { Section = "Path", Key = "PathBoFloorInterface" },
					}
				))
				{
					dest = typeof (MaitreD_Scout__StopWatcher);
				}
				else
				{
					// A write that left the watched keys alone just clears the flag, so later
					// ticks skip the comparison until the next write.
					Context.BackOfficeConfigFileWatcher.Dirty = false;
				}
			}

			// The same check applies to the table-management file, limited to the
			// General/Interface entry.
			if (dest == null && Context.TableManagementConfigFileWatcher != null && Context.TableManagementConfigFileWatcher.Dirty)
			{
				if (Context.Environment.MaitreD.TableManagementConfigData.IsDirtyAgainst(
					Context.Environment.MaitreD.TableManagementConfigFile.FullName,
					new List<Entry> {
						new Entry { Section = "General", Key = "Interface" }
					}
				))
				{
					dest = typeof (MaitreD_Scout__StopWatcher);
				}
				else
				{
					Context.TableManagementConfigFileWatcher.Dirty = false;
				}
			}

			// With nothing to do, the job pauses briefly and schedules itself again, which makes
			// Tick a polling loop.
			if (dest == null)
			{
				SleepBit();
				dest = typeof (MaitreD_Scout__Tick);
			}

			return dest;
		}
	}

	[JobStatus("AdaptaterConnected", UserStatus.AdaptaterConnected)]
	public class MaitreD_Scout__Start: Job
	{
		public override Type Do()
		{
			// ToList is needed for List.ForEach, and it fixes the set before any Start call
			// changes IsStarted.
			Context
				.Scouts
				.Where(x => x.CanStart)
				.Where(x => !x.IsStarted)
				.ToList()
				.ForEach(x => x.Start());
			
			// Every watcher gets Start, including any that are already started.
			Context
				.FileWatchers
				.ForEach(x => x.Start());

			return typeof (MaitreD_Scout__Tick);
		}
	}
	
	[JobStatus("AdaptaterConnected", UserStatus.AdaptaterConnected)]
	public class MaitreD_Scout__ResetWatcher: Job
	{
		public override Type Do()
		{
			// Only failed scouts whose directory exists are reset. A failed scout with a missing
			// directory keeps HasException set, so Tick can route back here on every pass.
			Context
				.Scouts
				.Where(x => x.Config.Directory.Exists)
				.Where(x => x.HasException)
				.ToList()
				.ForEach(x => x.Reset());

			return typeof (MaitreD_Scout__Tick);
		}
	}

	[JobStatus("AdaptaterDisconnection", UserStatus.AdaptaterConnected)]
	public class MaitreD_Scout__StopWatcher: Job
	{
		public override Type Do()
		{
			// Scouts whose directory no longer exists are neither stopped here nor waited for in
			// WaitForStopped_Tick.
			Context
				.Scouts
				.Where(x => x.Config.Directory.Exists)
				.Where(x => x.IsStarted)
				.ToList()
				.ForEach(x => x.Stop());
			
			Context
				.FileWatchers
				.ForEach(x => x.Stop());
			
			return typeof (MaitreD_Scout__WaitForStopped_Tick);
		}
	}
	
	[JobStatus("AdaptaterDisconnection", UserStatus.AdaptaterConnected)]
	public class MaitreD_Scout__WaitForStopped_Tick: Job
	{
		public override Type Do()
		{
			var waiting = false;

			var scouts = Context
				.Scouts
				.Where(x => x.Config.Directory.Exists)
				.Where(x => x.IsStarted);

			// The job keeps polling every 500 ms for as long as any scout with an existing
			// directory, or any watcher, still reports started.
			if (waiting || scouts.Any() || Context.FileWatchers.Any(x => x.Started))
			{
				SleepMs(500);
				return typeof (MaitreD_Scout__WaitForStopped_Tick);
			}
			
			return typeof (MaitreD_Scout_End);
		}
	}
	
	[JobStatus("AdaptaterDisconnection")]
	public class MaitreD_Scout_End: Job
	{
		public override Type Do()
			=> typeof(Terminate_Start);
	}
}
