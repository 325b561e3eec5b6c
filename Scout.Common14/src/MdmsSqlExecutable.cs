/*
 * Launches or locates the mdmssql program, passing connection and directory settings as
 * command-line switches. Start stores the given MdmsSqlExecutionConfig before reading StartInfo,
 * and StartInfo builds its arguments from that stored config, so StartInfo only works after Start
 * has assigned it. Find matches by executable alone. Like Start, it returns an MdmsSqlProcess,
 * whose constructor can throw if execution info cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Scout.Common14.MaitreD;

namespace Scout.Common14
{
    public class MdmsSqlExecutable
    {
        public ExecutableInfo ExecutableInfo { get; private set; }

        private MdmsSqlExecutionConfig Config
        {
            get; set;
        }

        protected ProcessStartInfo StartInfo
        {
            get
            {
                var result = new ProcessStartInfo()
                {
                    FileName = ExecutableInfo.Executable.FullName,
                    UseShellExecute = false,
                };

                // Each entry becomes /key"value", and the entries are joined with spaces. For
                // example, Server db with Port 1433 gives /S"db,1433", and a null User gives /U"".
                // A null Server still yields ",1433", because concatenation treats null as empty.
                var arguments = new Dictionary<string, string>();

                arguments.Add("S", Config.Server + "," + Config.Port);
                arguments.Add("U", Config.User ?? "");
                arguments.Add("P", Config.Pass ?? "");
                arguments.Add("d", Config.Database ?? "");
                arguments.Add("R", Config.DataDirectory ?? "");
                arguments.Add("D", Config.ProgramDirectory ?? "");
                arguments.Add("f", Config.f ?? "");
                arguments.Add("r", Config.r ?? "");
                arguments.Add("s", Config.s ?? "");

                result.Arguments = string.Join(
                    " ",
                    arguments.Select(x => "/" + x.Key +"\"" + x.Value + "\"").ToArray()
                );

                result.WindowStyle = ProcessWindowStyle.Minimized;


                return result;
            }
        }

        public MdmsSqlExecutable(ExecutableInfo executableInfo)
        {
            if (executableInfo == null || executableInfo.Executable == null || !executableInfo.Executable.Exists)
            {
                throw new Exception("Invalid executableInfo.");
            }

            ExecutableInfo = executableInfo;
        }

        public MdmsSqlProcess Start(MdmsSqlExecutionConfig config)
        {
            // Find can also throw, from MdmsSqlProcess construction, before anything is launched.
            if (Find() != null)
            {
                throw new Exception("A process is already running.");
            }

            try
            {
                // Config is assigned inside the try, so a null config fails while StartInfo is
                // built and surfaces as the wrapped start exception.
                Config = config;

                var process = Process.Start(StartInfo);

                // The wrapper's constructor retries reading execution info and may throw; that
                // exception is also caught and wrapped here.
                return new MdmsSqlProcess(process);
            }
            catch (Exception ex)
            {
                ExceptionExtensions.Trace(ex);

                throw new Exception("Unable to start process.", ex);
            }
        }

        public MdmsSqlProcess Find()
        {
            Trace.WriteLine("Process (target)");
            Trace.Indent();
            Trace.WriteLine(ExecutableInfo.Executable.FullName);
            Trace.Unindent();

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

            return new MdmsSqlProcess(process);
        }

    }
}
