/*
 * Launches or locates the converter program for one executable and config file pair. The
 * constructor requires both files to exist, and StartInfo is rebuilt on each access from them and
 * from app settings that choose the window style and an optional login switch. Start refuses to
 * launch while Find reports a matching process. Find throws instead of returning when a running
 * process uses a different executable or config. Both return a ConverterProcess, whose minimizer
 * starts as soon as it is constructed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Configuration;
using Scout.Common14.MaitreD;

namespace Scout.Common14
{
    public class ConverterExecutable
    {
        public ExecutableInfo ExecutableInfo { get; private set; }

        public FileInfo ConfigFile { get; private set; }

        protected ProcessStartInfo StartInfo
        {
            get
            {
                var result = new ProcessStartInfo();

                result.FileName = ExecutableInfo.Executable.FullName;
                result.Arguments = string.Format("/f\"{0}", ConfigFile.FullName);
                result.RedirectStandardOutput = false;

                result.WindowStyle = ProcessWindowStyle.Minimized;

                bool done;

                // The window style starts as Minimized. scout.hidden is checked first, and if it
                // parses at all, scout.visible is ignored: hidden=false with visible=true stays
                // Minimized. When scout.hidden is missing or unparsable, visible=true gives
                // Normal.
                if (bool.TryParse(ConfigurationManager.AppSettings["scout.hidden"], out done))
                {
                    if (done)
                    {
                        result.WindowStyle = ProcessWindowStyle.Hidden;
                    }
                }
                else if (bool.TryParse(ConfigurationManager.AppSettings["scout.visible"], out done))
                {
                    if (done)
                    {
                        result.WindowStyle = ProcessWindowStyle.Normal;
                    }
                }

                bool skip;

                // When scout.trytoskiplogin parses as true, extra switches are appended to the
                // arguments; false or an unparsable value leaves them unchanged.
                if (bool.TryParse(ConfigurationManager.AppSettings["scout.trytoskiplogin"], out skip))
                {
                    if (skip)
                    {
                        result.Arguments += "/ac0 /al1";
                    }
                }

                return result;
            }
        }

        public ConverterExecutable(ExecutableInfo executableInfo, FileInfo configFile)
        {
            // Validation happens only here; StartInfo and Start do not check the files again.
            if (executableInfo == null || executableInfo.Executable == null || !executableInfo.Executable.Exists)
            {
                throw new Exception("Invalid executableInfo.");
            }

            ExecutableInfo = executableInfo;

            if (configFile == null || !configFile.Exists)
            {
                throw new Exception("Invalid executableInfoconfigFile.");
            }

            ConfigFile = configFile;
        }

        public ConverterProcess Start()
        {
            // Find can itself throw when a converter with another executable or config is running,
            // so that case also aborts Start before any launch.
            var running = Find();
            if (running != null)
            {
                // Find's ConverterProcess is not handed on, so its minimizer is stopped here.
                running.StopMinimizer();
                throw new Exception("A converter is already running.");
            }

            try
            {
                var process = Process.Start(StartInfo);

                // Passing -1 blocks with no timeout until the new process is idle for input.
                // WaitForInputIdle throws for a process without a graphical interface, and that
                // exception is wrapped below.
                process.WaitForInputIdle(-1);

                return new ConverterProcess(process);
            }
            catch (Exception ex)
            {
               // The original exception is traced and kept as the inner exception of the one
               // thrown.
               ExceptionExtensions.Trace(ex);

                throw new Exception("Unable to start converter.", ex);
            }
        }

        public ConverterProcess Find()
        {
            Trace.WriteLine("Process (target)");
            Trace.Indent();
            Trace.WriteLine(ExecutableInfo.Executable.FullName);
            Trace.WriteLine(ConfigFile.FullName);
            Trace.Unindent();

            // The lookup uses the executable only; the config check follows once a process is
            // found.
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
            if (processExecutionInfo.BackOfficeConfigFile != null)
            {
                Trace.WriteLine(processExecutionInfo.BackOfficeConfigFile.FullName);
            }
            Trace.Unindent();

            // Paths are compared case-insensitively, so a path that differs only in letter case
            // still counts as the same executable.
            if (!string.Equals(processExecutionInfo.Executable.FullName, ExecutableInfo.Executable.FullName, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("A converter using another executable have been found.");
            }

            // A found process with no readable config path is treated as a conflict, not as
            // absent.
            if (processExecutionInfo.BackOfficeConfigFile == null)
            {
                throw new Exception("A converter using no config have been found.");
            }

            if (!string.Equals(processExecutionInfo.BackOfficeConfigFile.FullName, ConfigFile.FullName, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("A converter using another config have been found.");
            }

            // Constructing the wrapper starts its minimize timer immediately.
            return new ConverterProcess(process);
        }
    }
}
