/*
 * For Veloce the adapter only idles: after the start job, the tick job sleeps one second and
 * queues itself again, so none of these jobs leads to VeloceGuidelines_End.
 */
using System;
using Scout.Common14;

namespace Scout.Worker14.Jobs
{
	[JobStatus("AdaptaterConnection")]
	public class VeloceGuidelines_Start: Job
	{
		public override Type Do()
			=> typeof (VeloceGuidelines__Tick);
	}

	[JobStatus("VeloceGuidelines", UserStatus.VeloceGuidelines)]
	public class VeloceGuidelines__Tick: Job
	{
		public override Type Do()
		{
			SleepMs(1000);
			return typeof (VeloceGuidelines__Tick);
		}
	}
	
	[JobStatus("AdaptaterDisconnection")]
	public class VeloceGuidelines_End: Job
	{
		public override Type Do()
			=> typeof(Terminate_Start);
	}
}
