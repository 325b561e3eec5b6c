/*
 * Launches or locates the invoice extractor for a given executable, minimized and with no
 * arguments. Start throws if Find sees a process for the same executable. Unlike the converter
 * launcher, it neither checks a config file nor waits for the new process to become idle.
 */
using System;
using System.Diagnostics;
using Scout.Common14.MaitreD;

namespace Scout.Common14
{
    public class InvoiceExtractorExecutable
    {
        public ExecutableInfo ExecutableInfo { get; private set; }

        protected ProcessStartInfo StartInfo
        {
            get
            {
                var result = new ProcessStartInfo()
                {
                    FileName = ExecutableInfo.Executable.FullName,
                    WindowStyle = ProcessWindowStyle.Minimized
                };

                return result;
            }
        }

        public InvoiceExtractorExecutable(ExecutableInfo executableInfo)
        {
            // The executable must exist at construction; StartInfo reads its path again on each
            // access.
            if (executableInfo == null || executableInfo.Executable == null || !executableInfo.Executable.Exists)
            {
                throw new Exception("Invalid executableInfo.");
            }

            ExecutableInfo = executableInfo;
        }

        public InvoiceExtractorProcess Start()
        {
            if (Find() != null)
            {
                throw new Exception("A process is already running.");
            }

            try
            {
                // Returns right after launch, so the extractor's window may not exist yet;
                // InvoiceExtractorProcess.WaitForIdle covers that wait.
                var process = Process.Start(StartInfo);

                return new InvoiceExtractorProcess(process);
            }
            catch (Exception ex)
            {
                ExceptionExtensions.Trace(ex);

                throw new Exception("Unable to start process.", ex);
            }
        }

        public InvoiceExtractorProcess Find()
        {
            Trace.WriteLine("Process (target)");
            Trace.Indent();
            Trace.WriteLine(ExecutableInfo.Executable.FullName);
            Trace.Unindent();

            // Any running process for this executable is returned, with no further check.
            var process = Win32Helper.FindProcessByExecutable(ExecutableInfo.Executable);

            if (process == null)
            {
                Trace.WriteLine("Process (not found)");

                return null;
            }

            var processExecutionInfo = new ProcessExecutionInfo(process);

            Trace.WriteLine("Process (found)");
            Trace.Indent();
            Trace.WriteLine(processExecutionInfo.Executable.FullName);
            Trace.Unindent();

            return new InvoiceExtractorProcess(process);
        }
    }
}
