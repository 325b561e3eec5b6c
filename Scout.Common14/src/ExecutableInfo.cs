/*
 * Describes a program file and, for a running process, how it was started. ProcessExecutionInfo
 * gets the executable and working folder from Win32Helper, then gets the command line either from
 * Win32Helper on Unix or from a WMI query on Windows.
 */
using System.Diagnostics;
using System.IO;

namespace Scout.Common14
{
    public class ExecutableInfo
    {
        public FileInfo Executable { get; private set; }

        /// <summary>
        /// Null when the file is missing.
        /// </summary>
        public FileVersionInfo Version => Executable.Exists ? FileVersionInfo.GetVersionInfo(Executable.FullName) : null;

        public ExecutableInfo(FileInfo executable)
        {
            Executable = executable;
        }
    }

    /// <summary>
    /// The executable, command line and working folder of a running process.
    /// </summary>
    public class ProcessExecutionInfo : ExecutableInfo
    {
        public string CommandLine { get; private set; }
        public DirectoryInfo WorkingDirectory { get; private set; }

        public ProcessExecutionInfo(Process process) : base(Win32Helper.ExecutableOf(process))
        {
            WorkingDirectory = Win32Helper.WorkingDirectoryOf(process);
            if (Win32Helper.IsUnix)
            {
                CommandLine = string.Join(" ", Win32Helper.CommandLineOf(process));
            }
            else
            {
                // The query filters on the process id, so the last row returned sets CommandLine.
                // If no row comes back, or the value is not a string, CommandLine stays null.
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                {
                    foreach (var item in searcher.Get())
                    {
                        CommandLine = item["CommandLine"] as string;
                    }
                }
            }
        }
    }
}
