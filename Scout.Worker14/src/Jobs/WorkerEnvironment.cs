/*
 * Scans the worker's machine. A new Environment replaces the old one on Context and the scan
 * counter rises, then the computer SID is read before the chain moves on to MaitreD configuration
 * discovery. The jobs carrying JobOnException name POS_Start, and the Ack job uploads the
 * environment before handing over to POS inference.
 */
using System;

using Scout.Common14;

namespace Scout.Worker14.Jobs
{
	[JobStatus("EnvironmentAnalysis")]
	[JobOnException(typeof(POS_Start))]
	public class WorkerEnvironment_Start: Job
	{
		public override Type Do()
		{
			Context.Environment = new Environment();
			
			// This count sets the retry delay chosen in POS__Unknown.
			Context.EnvironmentScans++;
			
			return typeof(WorkerEnvironment__Computer);
		}
	}

	[JobStatus("ComputerAnalysis")]
	[JobOnException(typeof(POS_Start))]
	public class WorkerEnvironment__Computer: Job
	{
		public override Type Do()
		{
			Context.Environment.ComputerSID = Win32Helper.GetComputerSid();
			return typeof(WorkerEnvironment__POS);
		}
	}
	
	[JobStatus("EnvironmentAnalysis")]
	[JobOnException(typeof(POS_Start))]
	public class WorkerEnvironment__POS: Job
	{
		public override Type Do()
			=> typeof(WorkerEnvironment__MaitreD_FindConfigs);
	}

	[JobStatus("EnvironmentAnalysis")]
	public class WorkerEnvironment_Stop: Job
	{
		public override Type Do()
			=> typeof(POS_Start);
	}

	[JobStatus("EnvironmentAnalysis")]
	[JobOnException(typeof(POS_Start))]
	public class WorkerEnvironment__Ack: Job
	{
		public override Type Do()
		{
			Context.AwsWorkspace.Upload("environment.json", Context.Environment);
			return typeof(WorkerEnvironment_Stop);
		}
	}
}
