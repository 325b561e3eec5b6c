/*
 * Wraps a started mdmssql process, reading its execution info with retries, and offers kill and a
 * timed wait for exit.
 */
using System;
using System.Diagnostics;
using Scout.Common14.MaitreD;

namespace Scout.Common14
{
    public class MdmsSqlProcess
    {
        public Process Process { get; private set; }

        public ProcessExecutionInfo ProcessExecutionInfo { get; private set; }

        public MdmsSqlProcess(Process process)
        {
            Process = process;

            Exception saveException = null;
            int i = 0;

            // Makes up to ten attempts back to back with no delay. Only the last failure is kept,
            // and it becomes the inner exception if all ten attempts fail.
            while (i < 10 && ProcessExecutionInfo == null)
            {
                try
                {
                    ProcessExecutionInfo = new ProcessExecutionInfo(process);
                }
                catch (Exception ex)
                {
                    saveException = ex;
                }

                i++;
            }

            if (ProcessExecutionInfo == null)
            {
                throw new Exception("Unable to create execution info for process.", saveException);
            }
        }

        public void Kill()
        {
            if (Process == null)
            {
                throw new Exception("Unable to kill mdmssqlProcess (Process == null).");
            }

            // Kill does not wait for the process to exit; WaitForExit is the way to observe that
            // it is gone.
            Process.Kill();
        }

        public bool WaitForExit(TimeSpan timeout)
        {
            if (Process == null)
            {
                throw new Exception("Unable to WaitForExit on invoiceextractor (Process == null).");
            }

            // Returns false on timeout; a span beyond the Int32 millisecond range makes
            // Convert.ToInt32 throw OverflowException.
            return Process.WaitForExit(Convert.ToInt32(timeout.TotalMilliseconds));
        }
    }
}
