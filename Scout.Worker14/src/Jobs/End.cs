/*
 * Final job of the chain: its Do returns no successor type.
 */
using System;

namespace Scout.Worker14.Jobs
{
	public class End: Job
	{
		public override Type Do()
			=> null;
	}
}
