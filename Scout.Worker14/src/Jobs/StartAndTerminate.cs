/*
 * Holds the entry job, which goes straight to piping, and the three-step termination chain that
 * reaches End without doing work of its own.
 */
using System;
using Scout.Common14;

namespace Scout.Worker14.Jobs
{
	[JobStatus("StartingAdapter")]
	public class Start: Job
	{
		public override Type Do()
			=> typeof(Piping_Start);
	}

	public class Terminate_Start: Job
	{
		public override Type Do()
			=> typeof(Terminate__Terminate);
	}

	public class Terminate__Terminate: Job
	{
		public override Type Do()
			=> typeof(Terminate_End);
	}

	public class Terminate_End: Job
	{
		public override Type Do()
			=> typeof(End);
	}
}
