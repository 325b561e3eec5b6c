/*
 * Subclass that passes a Process straight to the shared ProcessExecutionInfo base and adds
 * nothing.
 */
using System.Diagnostics;

namespace Scout.Common14.POSitouch
{
    public class ProcessExecutionInfo : Scout.Common14.ProcessExecutionInfo
    {
        public ProcessExecutionInfo(Process process) : base(process)
        {
           
        }
    }
}
