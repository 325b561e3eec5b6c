/*
 * Locates a back office install and its files. The config file comes from an environment variable
 * path or, failing that, from processes running known executables. Once parsed with
 * ReadConfigFile, its Path section yields the program, data and floor interface directories, and
 * the data directory yields ARCHIVE and TableManagement.ini. Most Find methods wrap any failure in
 * an Exception naming what was not found, with the cause as InnerException; FindExecutables
 * instead swallows errors. ExtractFiscalDate and ToFiscalDateStr convert between dates and the
 * yyyyMMdd text that starts object file names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace Scout.Common14.MaitreD
{
    public static class Helper
    {
        /*
        Checking any environment variables (Value = full path of the BackOffice config file.) - If yes
            Confirm Back Office config file with env vars '%RESTOCK_MAITRED_BOINI_FILE%'
        No - Find the actual program executable
            Determine Back Office config file from running executables
        */
        public static String FindBackOfficeConfigFileFromEnvVars()
        {
            // Returns null when the variable is unset.
            return System.Environment.GetEnvironmentVariable("RESTOCK_MAITRED_BOINI_FILE");
        }

        /// <summary>
        /// Finding Back Office config file
        /// </summary>
        public static FileInfo FindBackOfficeConfig(String pathFromEnvVars)
        {
            FileInfo fileInfo = null;
            // A path from the environment is final: if that file is missing this throws rather
            // than falling back to the process scan.
            if (pathFromEnvVars.IsRelevant())
            {
                try
                {
                    // confirm with env var path
                    var fiEnvVar = new FileInfo(pathFromEnvVars);
                    if (fiEnvVar.Exists)
                    {
                        fileInfo = fiEnvVar;
                        return fileInfo;
                    }
                    // Caught by the catch just below, so callers see the outer message with this
                    // one as InnerException.
                    throw new Exception("Back office config file does not exist. (path from env)");
                }
                catch (Exception ex)
                {
                    throw new Exception("An error occured while testing is back office config file exists. (path from env)", ex);
                }
            }

            // attempt to find back office config from running executables (we assume at this point that no env var exists)
            try
            {
                // ToList forces the lazy process query to run inside the try, so its errors are
                // wrapped too.
                var fileInfos = GetProcessExecutionInfoOf(Constants.SomeExecutableNames).ToList().Select(x => x.BackOfficeConfigFile).NotNull().ToList();
                var groupings = fileInfos.GroupBy(x => { return x.FullName; });
                if (groupings.Any())
                {
                    // Paths are grouped by exact FullName and the most frequent one wins.
                    // OrderByDescending is stable, so on a tie the path seen first wins. Example:
                    // processes reporting A, B, A give groups A (2) and B (1), so A is returned.
                    fileInfo = groupings.OrderByDescending(x => { return x.Count(); }).Select(x => { return x.First(); }).FirstOrDefault();
                }

                // Also reached when no process matched at all, so an empty scan ends in this
                // exception.
                if (fileInfo == null)
                {
                    throw new Exception("No BO config found.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to determine BO config.", ex);
            }

            return fileInfo;
        }

        public static CustomIniData ReadConfigFile(FileInfo file)
        {
            var data = new CustomIniData();
            // Load errors are not wrapped here, unlike in the Find helpers. A null file throws
            // NullReferenceException on FullName.
            data.Load(file.FullName);
            return data;
        }

        public static DirectoryInfo FindProgramDirectory(CustomIniData config)
        {
            DirectoryInfo directoryInfo = null;
            try
            {
                // Reads the Path/PathProgram entry. The directory must already exist, or this
                // throws with the cause wrapped.
                var x = config.GetUniq("Path", "PathProgram");
                if (x.IsRelevant() && Directory.Exists(x))
                {
                    directoryInfo = new DirectoryInfo(x);
                }
                else
                {
                    throw new Exception("Program directory not present in config file.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to find Program directory.", ex);
            }
            return directoryInfo;
        }

        /// <summary>
        /// Find Data directory
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static DirectoryInfo FindDataDirectory(CustomIniData config)
        {
            DirectoryInfo directoryInfo = null;
            try
            {
                // Applies the same existence rule as the program directory, for the Path/PathData
                // entry.
                var x = config.GetUniq("Path", "PathData");
                if (x.IsRelevant() && Directory.Exists(x))
                {
                    directoryInfo = new DirectoryInfo(x);
                }
                else
                {
                    throw new Exception("Data directory not present in config file.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to find Data directory.", ex);
            }
            return directoryInfo;
        }

        /// <summary>
        /// Find Archive directory
        /// </summary>
        /// <param name="dataDirectory"></param>
        /// <returns></returns>
        public static DirectoryInfo FindArchiveDirectory(DirectoryInfo dataDirectory)
        {
            DirectoryInfo directoryInfo = null;
            try
            {
                // ARCHIVE is a fixed name beneath the data directory. A null dataDirectory fails
                // on FullName and is wrapped just like a missing folder.
                var di = new DirectoryInfo(Path.Combine(dataDirectory.FullName, "ARCHIVE"));
                if (di.Exists)
                {
                    directoryInfo = di;
                }
                else
                {
                    throw new Exception("Archive directory doesn't exist.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to find Archive directory.", ex);
            }
            return directoryInfo;
        }

        /// <summary>
        /// Find FloorInterface directory
        /// </summary>
        /// <param name="config"></param>
        public static DirectoryInfo FindFloorInterfaceDirectory(CustomIniData config)
        {
            DirectoryInfo directoryInfo = null;
            
            try
            {
                const String errDetails = "Floor interface directory not present in config file.";
                // Unlike the program and data directories, existence is not checked, so the
                // returned directory may not exist on disk.
                var x = config.GetUniq("Path", "PathBoFloorInterface");
                if (x.IsRelevant())
                {
                    directoryInfo = new DirectoryInfo(x);
                } else
                {
                    throw new Exception(errDetails);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to find Floor interface directory.", ex);
            }
            return directoryInfo;
        }

        public static DirectoryInfo FindFloorInterfaceDirectoryCandidate(DirectoryInfo floorInterfaceDirectory, CustomIniData config)
        {
            DirectoryInfo candidate = null;
            try
            {
                const String errDetails = "Unable to determine a candidate for Floor interface directory from config file.";
                // Takes every Path/PathBoFloorInterface value, drops those equal to the current
                // directory's FullName by exact string comparison, and keeps the last one left.
                // Example: values C:\A, C:\B, C:\A with current C:\A leave C:\B. A trailing slash
                // or different letter case counts as a different path.
                var x = config.GetAll("Path", "PathBoFloorInterface")
                    .Where(y => { 
                        return y != floorInterfaceDirectory.FullName;
                    }).LastOrDefault();

                if (x.IsRelevant())
                {
                    candidate = new DirectoryInfo(x);
                } else
                {
                    throw new Exception(errDetails);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to find Floor interface directory.", ex);
            }
            return candidate;
        }

        /// <summary>
        /// Find TableManagement config
        /// </summary>
        /// <param name="dataDirectory"></param>
        /// <returns></returns>
        public static FileInfo FindTableManagementConfig(DirectoryInfo dataDirectory)
        {
            FileInfo file = null;
            try
            {
                // The file name is fixed under the data directory, and its absence throws, wrapped
                // with the TableManagement message.
                var X = new FileInfo(Path.Combine(dataDirectory.FullName, "TableManagement.ini"));
                if (X.Exists)
                {
                    file = X;
                } else
                {
                    throw new Exception("TableManagement config file doesn't exist.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to find TableManagement config.", ex);
            }
            return file;
        }

        public static IEnumerable<ExecutableInfo> FindExecutables(DirectoryInfo directory)
        {
            var infos = new List<ExecutableInfo>();

            try
            {
                // Lists only .exe files directly in directory, not in subfolders. ToList builds
                // each ExecutableInfo inside the try, so any failure, including a missing
                // directory, is swallowed and the empty list below is returned instead.
                return directory.GetFiles("*.exe").Select(x => {
                    return new ExecutableInfo(x);
                }).ToList();
            }
            catch (Exception)
            {
                ;
            }
            return infos;
        }

        private static IEnumerable<ProcessExecutionInfo> GetProcessExecutionInfoOf(IEnumerable<String> executableNames)
        {
            // Lazy: nothing is enumerated until the caller iterates, which FindBackOfficeConfig
            // does inside its try.
            return Win32Helper.AllProcessesWithExecutableName(executableNames).Select(x => { return new ProcessExecutionInfo(x); });
        }

        // DateTime
        public static DateTime ExtractFiscalDate(this String str, String prefix = null)
        {
            // Reads a date from the first eight characters after an optional prefix. Example:
            // "invoice_20240131_x.csv" with prefix "invoice_" leaves "20240131_x.csv", which
            // parses as 31 January 2024 at midnight. A prefix that is absent is simply ignored. A
            // null string, fewer than eight characters or a non-date all throw, wrapped in the
            // fiscal date message.
            try
            {
                var effectiveStr = str;
                if (effectiveStr == null)
                {
                    throw new Exception("String is null.");
                }

                if (prefix.IsRelevant())
                {
                    // StartsWith(String) compares using the current culture.
                    if (effectiveStr.StartsWith(prefix)) {
                        effectiveStr = effectiveStr.Substring(prefix.Length);
                    }
                }

                if (effectiveStr.Length < "yyyyMMdd".Length)
                {
                    throw new Exception("String length is incorrect.");
                }

                var date = effectiveStr.Substring(0, "yyyyMMdd".Length);

                // Exact invariant parsing rejects separators and impossible dates such as
                // 20240230. DateTimeStyles.None leaves Kind as Unspecified.
                if (DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime x))
                {
                    return x;
                }
                throw new Exception($"Unable to parse string ({ date }) as date.");
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to parse fiscal date from string.", ex);
            }
        }

        /// <summary>
        /// Inverse of ExtractFiscalDate: 31 January 2024 becomes "20240131", in the Gregorian
        /// calendar of the invariant culture that ExtractFiscalDate parses with.
        /// </summary>
        public static String ToFiscalDateStr(DateTime date)
        {
            // Time of day and Kind are dropped, so ExtractFiscalDate on the result returns
            // midnight of the same day.
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
