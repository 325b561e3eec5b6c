/*
 * Identifies the point-of-sale system from the scanned environment and routes the worker to match.
 * A compatible system is uploaded as pos.json and then sent by name to its adapter chain; an
 * incompatible one sleeps a minute per pass, forever. An unknown system waits on a growing retry
 * schedule measured from Context.POS.Date, and then goes through POS_Stop back to a new
 * environment scan.
 */
using System;
using System.Collections.Generic;

using Scout.Common14;
using Scout.Common14.Aws;

namespace Scout.Worker14.Jobs
{
	[JobStatus("POSInference")]
	public class POS_Start: Job
	{
		public override Type Do()
			=> typeof (POS__CompatibilityCheck);
	}

	[JobStatus("POSInference")]
	public class POS__CompatibilityCheck: Job
	{
		public override Type Do()
		{
			var pos = Context.POS = Context.Environment.FindPOSInfo();
			
			if (pos.IsUnknown) 
				return typeof(POS__Unknown);
			
			if (pos.IsCompatible)
				return typeof(POS__Compatible);

			return typeof(POS__Incompatible);
		}
	}

	[JobStatus("POSInference")]
	public class POS__Compatible: Job
	{
		public override Type Do()
			=> typeof(POS__Ack);
	}

	[JobStatus(UserStatus.POSInconsistent, "POSIncompatible")]
	public class POS__Incompatible: Job
	{
		public override Type Do()
		{
			SleepMs(60000);
			return typeof (POS__Incompatible);
		}
	}

	[JobStatus(UserStatus.POSInconsistent, "POSUnknown")]
	public class POS__UnknownDeadEnd: Job
	{
		public override Type Do()
		{
			SleepMs(1000);

			// Polls once a second until POS.Date has a value, then returns to the timed retry.
			if (Context.POS.Date != null)
				return typeof (POS__Unknown);
			
			return typeof (POS__UnknownDeadEnd);
		}
	}

	[JobStatus(UserStatus.POSInconsistent, "POSUnknownRetryScheduled")]
	public class POS__Unknown: Job
	{
		public override Type Do()
		{
			if (Context.POS.Date != null)
			{
				var boundaries = new List<Int32>()
				{
					1, 1, 2, 2, 3,
					3, 5, 5, 10, 10,
					15, 15, 30, 30
				};

				// The wait grows with EnvironmentScans and is capped at the last entry: scan 1
				// waits 1 minute, scan 7 waits 5, and scan 14 or later waits 30. This step
				// requires EnvironmentScans to be at least 1.
				var nth = Math.Min(Context.EnvironmentScans, boundaries.Count);
				var minutes = boundaries[nth - 1];
				var oneMinuteMs = 60000;
				var totalLatencyMs = minutes * oneMinuteMs;
				// Milliseconds left until POS.Date plus the wait. Example: Date two minutes ago
				// with a 5-minute wait gives about 180000 ms of sleep; on the next pass the time
				// is spent, so the job goes to POS_Stop.
				var deltams = Convert.ToInt32(
					(Context.POS.Date.Value.AddMilliseconds(totalLatencyMs) - DateTime.UtcNow).TotalMilliseconds
				);

				if (deltams > 0)
				{
					SleepMs(deltams);
					return typeof (POS__Unknown);
				}
				else
				{
					return typeof(POS_Stop);
				}
			}
			
			SleepMs(1000);
			return typeof (POS__UnknownDeadEnd);
		}
	}

	[JobStatus("POSInference")]
	[JobOnException(typeof(Terminate_Start))]
	public class POS__Ack: Job
	{
		public override Type Do()
		{
			Context.AwsWorkspace.Upload("pos.json", Context.POS);
			return typeof(POS_Stop);
		}
	}

	[JobStatus("POSInferenceDone")]
	public class POS_Stop: Job
	{
		public override Type Do()
		{
			// Only the retry path reaches here with an unknown POS. Rescanning increments
			// EnvironmentScans, which lengthens the next wait.
			if (Context.POS.IsUnknown)
			{
				return typeof(WorkerEnvironment_Start);
			}
			
			if (Context.POS.Name == Common14.MaitreD.Constants.Name)
			{
				return typeof(MaitreD_Scout_Start);
			}
			
			if (Context.POS.Name == Common14.Veloce.Constants.Name)
			{
				return typeof(VeloceGuidelines_Start);
			}
			
			if (Context.POS.Name == Common14.POSitouch.Constants.Name)
			{
				// POSitouch gets scouts only when an inbound directory was found; otherwise it
				// falls back to guidelines.
				if (Context.Environment.POSitouch.InboundDirectory != null)
					return typeof(POSitouch_Scout_Start);
				else
					return typeof(POSitouch_Guidelines_Start);
			}
			
			if (Context.POS.Name == Common14.Micros.Constants.Name)
			{
				return typeof(Micros_Scout_Start);
			}
			
			if (Context.POS.Name == Common14.BEST.Constants.Name)
			{
				return typeof(BEST_Scout_Start);
			}
			
			// Any name not matched above ends the worker.
			return typeof(Terminate_Start);
		}
	}

}
