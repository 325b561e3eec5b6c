using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace Scout.Common14
{
    /// <summary>
    /// File, hash, process and machine helpers. Where Windows has no Mono counterpart, a Unix
    /// branch reads /proc and /etc instead.
    /// </summary>
    public static class Win32Helper
    {
        public static bool IsUnix => System.Environment.OSVersion.Platform == PlatformID.Unix;

        public static string PathOf(params string[] parts)
        {
            return Path.Combine(parts);
        }

        /// <summary>
        /// A new empty directory of its own, so callers may delete it whole.
        /// </summary>
        public static DirectoryInfo GetTempDirectory(string prefix = null)
        {
            var directory = new DirectoryInfo(Path.Combine(Path.GetTempPath(), (prefix ?? "restock") + "-" + Guid.NewGuid().ToString("N")));
            directory.Create();
            return directory;
        }

        /// <summary>
        /// A file that does not exist yet, alone in a new temporary directory.
        /// </summary>
        public static FileInfo GetTempFile(string fileName = null)
        {
            return new FileInfo(Path.Combine(GetTempDirectory().FullName, fileName ?? Guid.NewGuid().ToString("N") + ".tmp"));
        }

        public static string GetHashSha256(string text)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(x => x.ToString("x2")));
            }
        }

        /// <summary>
        /// Hex, so it holds no '.', and independent of the order the entries were added in.
        /// </summary>
        public static string ComputeHash(Dictionary<string, string> values)
        {
            return GetHashSha256(string.Join("\n", values.OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value)));
        }

        /// <summary>
        /// The machine's own SID. Under Unix there is no account database, so the sub-authorities
        /// come from /etc/machine-id, which is stable for the machine.
        /// </summary>
        public static SecurityIdentifier GetComputerSid()
        {
            if (IsUnix)
            {
                var id = File.ReadAllText("/etc/machine-id").Trim();
                var parts = Enumerable.Range(0, 3).Select(i => Convert.ToUInt32(id.Substring(i * 8, 8), 16));
                return new SecurityIdentifier("S-1-5-21-" + string.Join("-", parts));
            }
            return (SecurityIdentifier)new NTAccount(System.Environment.MachineName).Translate(typeof(SecurityIdentifier));
        }

        /// <summary>
        /// Under Unix a managed program runs as mono: its executable is then the first argument
        /// that is not an option of mono's.
        /// </summary>
        public static string[] CommandLineOf(Process process)
        {
            var args = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length > 1 && Path.GetFileName(args[0]).StartsWith("mono"))
            {
                args = args.Skip(1).SkipWhile(x => x.StartsWith("-")).ToArray();
            }
            return args;
        }

        public static FileInfo ExecutableOf(Process process)
        {
            if (IsUnix)
            {
                var path = CommandLineOf(process).First();
                return new FileInfo(Path.IsPathRooted(path) ? path : Path.Combine(WorkingDirectoryOf(process).FullName, path));
            }
            return new FileInfo(process.MainModule.FileName);
        }

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        static extern int readlink(string path, byte[] buffer, int size);

        public static DirectoryInfo WorkingDirectoryOf(Process process)
        {
            if (IsUnix)
            {
                var buffer = new byte[4096];
                var length = readlink("/proc/" + process.Id + "/cwd", buffer, buffer.Length);
                return new DirectoryInfo(Encoding.UTF8.GetString(buffer, 0, length));
            }
            return ExecutableOf(process).Directory;
        }

        public static IEnumerable<Process> AllProcessesWithExecutableName(IEnumerable<string> executableNames)
        {
            var names = new HashSet<string>(executableNames, StringComparer.InvariantCultureIgnoreCase);
            return Process.GetProcesses().Where(x =>
            {
                try
                {
                    return names.Contains(ExecutableOf(x).Name);
                }
                catch (Exception)
                {
                    return false;
                }
            }).ToList();
        }

        public static Process FirstProcessWithExecutableName(string executableName)
        {
            return AllProcessesWithExecutableName(new[] { executableName }).FirstOrDefault();
        }

        /// <summary>
        /// With wait, returns once every process found has exited.
        /// </summary>
        public static void KillAllProcessesByExecutableName(string executableName, bool wait)
        {
            foreach (var process in AllProcessesWithExecutableName(new[] { executableName }))
            {
                try
                {
                    process.Kill();
                    if (wait)
                    {
                        process.WaitForExit();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The Safe members report nothing: a missing program or service, or a host without a
        /// service manager, leaves things as they are.
        /// </summary>
        public static void StopExecutableSafe(FileInfo executable)
        {
            try
            {
                KillAllProcessesByExecutableName(executable.Name, true);
            }
            catch (Exception)
            {
            }
        }

        public static void StartExecutableSafe(FileInfo executable)
        {
            try
            {
                Process.Start(new ProcessStartInfo(executable.FullName) { WorkingDirectory = executable.DirectoryName });
            }
            catch (Exception)
            {
            }
        }

        public static void StopServiceSafe(string serviceName)
        {
            try
            {
                using (var service = new System.ServiceProcess.ServiceController(serviceName))
                {
                    if (service.Status != System.ServiceProcess.ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void StartServiceSafe(string serviceName)
        {
            try
            {
                using (var service = new System.ServiceProcess.ServiceController(serviceName))
                {
                    if (service.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        service.Start();
                        service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
