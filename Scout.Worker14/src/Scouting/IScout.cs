/*
 * The contract every scout meets for the adaptation jobs: Adapt and Sync run once, then Start,
 * Reset and Stop are driven by the flags that the tick jobs poll.
 */
using System;
using Newtonsoft.Json;
using Scout.Common14;
using Scout.Common14.Aws;
using Scout.Worker14.Jobs;

namespace Scout.Worker14.Scouting
{
	public interface IScout
	{
		bool IsStarted { get; }
		DateTime? Date { get; }
		void Start();
		void Stop();
		void Reset();
		bool HasException { get; }
		bool CanStart { get; }
		ScoutConfig Config { get; }
		void Sync(JobContext context, AwsHelper awsHelper);
		void Adapt(Environment environment, JobContext context, AwsHelper awsHelper);
	}
}
