/*
 * Three jobs create a workspace with a new random Guid and the shared AWS context, store it on
 * Context, and then hand over to the worker-environment scan.
 */
using System;
using Scout.Common14;
using Scout.Common14.Aws;

namespace Scout.Worker14.Jobs
{
	[JobStatus("WorkspaceConfiguration")]
	public class AwsWorkspace_Start: Job
	{
		public override Type Do()
			=> typeof(AwsWorkspace__Create);
	}

	[JobStatus("WorkspaceConfiguration")]
	public class AwsWorkspace__Create: Job
	{
		public override Type Do()
		{
			Context.AwsWorkspace = new AwsWorkspace(
				Guid.NewGuid(),
				Context.AwsContext
			);

			return typeof(AwsWorkspace_End);
		}
	}
	
	[JobStatus("WorkspaceConfigurationDone")]
	public class AwsWorkspace_End: Job
	{
		public override Type Do()
			=> typeof(WorkerEnvironment_Start);
	}
}
