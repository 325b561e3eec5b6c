/*
 * Gives the BEST namespace its own ProcessExecutionInfo type and passes the process straight to
 * the shared base.
 */
using Scout.Common14;
using Scout.Common14.Aws;

namespace Scout.Common14.BEST
{
    public class ProcessExecutionInfo :
        Scout.Common14.ProcessExecutionInfo
    {
        public ProcessExecutionInfo(System.Diagnostics.Process process) :
            base(process)
        {
        }
    }
}
