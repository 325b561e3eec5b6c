/*
 * Holds the POS name that Environment.FindPOSInfo reports, and a process-info type that only
 * forwards to its base.
 */
using Scout.Common14.Micros.Api;

namespace Scout.Common14.Micros
{
    public class Constants
    {
        public Constants()
        {
        }
        public static string Name = "Oracle Hospitality Simphony";
    }
    public class ProcessExecutionInfo : Scout.Common14.ProcessExecutionInfo
    {
        public ProcessExecutionInfo(System.Diagnostics.Process process) : base(process)
        {
        }
    }
}
