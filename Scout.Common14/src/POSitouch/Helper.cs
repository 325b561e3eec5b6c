/*
 * Static discovery routines for a POSitouch setup: reading the inbound path env var, finding the
 * back-office directory from running processes, locating and parsing its INI config, locating its
 * executables, pulling the virtual paths section, probing a directory for write access and
 * choosing the inbound directory. Each returns a value or null, except FindBackOfficeDirectory,
 * which throws when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IniParser;
using IniParser.Model;
using Scout.Common14;

namespace Scout.Common14.POSitouch
{
    public static class Helper
    {
        /// <summary>
        /// Returns null when RESTOCK_POSITOUCH_XML is not set.
        /// </summary>
        public static string FindInboundPathFromEnvVar()
        {
            return System.Environment.GetEnvironmentVariable("RESTOCK_POSITOUCH_XML");
        }

        static IEnumerable<ProcessExecutionInfo> GetProcessExecutionInfoOf(IEnumerable<string> executableNames)
        {
            // Select wraps each process lazily, so the wrappers are created only as the result is
            // enumerated.
            var infos = Win32Helper.AllProcessesWithExecutableName(executableNames).Select(x => new ProcessExecutionInfo(x));
            return infos;
        }

        /// <summary>
        /// Picks the working directory shared by the most running processes named in
        /// Constants.SomeExecutableNames; e.g. two processes in C:\BO and one in D:\X give C:\BO.
        /// Grouping is on FullName with case kept, and on a tie the stable descending sort keeps
        /// the group seen first.
        /// </summary>
        public static DirectoryInfo FindBackOfficeDirectory()
        {
            DirectoryInfo directory = null;
            try
            {
                var groups = GetProcessExecutionInfoOf(Constants.SomeExecutableNames)
                                .ToList()
                                .Select(x => x.WorkingDirectory)
                                .NotNull()
                                .ToList()
                                .GroupBy(x => x.FullName);
                if (groups.Any())
                {
                    directory = groups.OrderByDescending(x => x.Count()).Select(x => x.First()).FirstOrDefault();
                }
                if (directory == null)
                {
                    // Thrown inside the try, so it is wrapped as well: every failure reaches the
                    // caller as "Unable to determine BO directory." with the cause as inner
                    // exception.
                    throw new Exception("No BO directory found.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to determine BO directory.", ex);
            }
            return directory;
        }

        /// <summary>
        /// Only builds the path; whether the file exists is not checked.
        /// </summary>
        public static FileInfo FindBackOfficeConfig(DirectoryInfo boDirectory)
        {
            return new FileInfo(Path.Combine(boDirectory.FullName, Constants.BackOfficeConfigFileName));
        }

        public static IniData ReadBackOfficeConfig(FileInfo file)
        {
            var parser = new FileIniDataParser();
            return parser.ReadFile(file.FullName);
        }

        /// <summary>
        /// Returns null rather than throwing when the back-office executable is missing from the
        /// directory.
        /// </summary>
        public static ExecutableInfo FindBackOfficeProgramExecutable(DirectoryInfo boDirectory)
        {
            var exeInfo = new ExecutableInfo(new FileInfo(Path.Combine(boDirectory.FullName, Constants.BackOfficeExecutableName)));
            if (exeInfo.Executable.Exists)
            {
                return exeInfo;
            }
            return null;
        }

        /// <summary>
        /// Same check as for the back-office program: null when the startup executable is missing.
        /// </summary>
        public static ExecutableInfo FindStartupProgramExecutable(DirectoryInfo boDirectory)
        {
            var exeInfo = new ExecutableInfo(new FileInfo(Path.Combine(boDirectory.FullName, Constants.StartupProgramExecutableName)));
            if (exeInfo.Executable.Exists)
            {
                return exeInfo;
            }
            return null;
        }

        /// <summary>
        /// Returns the keys of the first section whose name matches the virtual section name
        /// ignoring case; null data, null sections or no match give null.
        /// </summary>
        public static KeyDataCollection FindVirtualPaths(IniData data)
        {
            KeyDataCollection paths = null;
            if (data != null && data.Sections != null)
            {
                foreach (var s in data.Sections)
                {
                    if (string.Equals(s.SectionName, Constants.BackOfficeConfigVirtualSectionName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        paths = s.Keys;
                        break;
                    }
                }
            }
            return paths;
        }

        /// <summary>
        /// Tests write access by creating and then deleting a marker file. A null directory or a
        /// successful probe returns null, and any failure is returned as the exception rather than
        /// thrown.
        /// </summary>
        public static Exception TouchInboundDirectory(DirectoryInfo directory)
        {
            if (directory != null)
            {
                try
                {
                    // A fresh GUID in the file name keeps the probe from overwriting an existing
                    // file.
                    var guid = Guid.NewGuid();
                    var tempFile = new FileInfo(Path.Combine(directory.FullName, "marker-" + guid.ToString() + ".tmp"));
                    File.WriteAllText(tempFile.FullName, "PLEASE IGNORE THIS FILE");
                    tempFile.Delete();
                }
                catch (Exception ex)
                {
                    return ex;
                }
            }
            return null;
        }

        /// <summary>
        /// Chooses the inbound directory in priority order: the env-var path if not empty, then
        /// Constants.DefaultInboundDirectory if it appears among the virtual paths, then the
        /// alphabetically first virtual path whose last segment is restock, then a virtual path
        /// equal to r:\; null if none apply.
        /// </summary>
        public static DirectoryInfo FindInboundDirectory(KeyDataCollection pathsCollection, string pathFromEnvVars)
        {
            DirectoryInfo directory = null;
            var paths = new List<DirectoryInfo>();
            if (pathsCollection != null)
            {
                if (pathsCollection.Any())
                {
                    // Each value may hold several paths separated by ';' and is lowercased first.
                    // Empty segments are dropped, since the DirectoryInfo constructor throws on them.
                    paths = pathsCollection
                                .Select(x => x.Value.ToLowerInvariant())
                                .SelectMany(x => x.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                .Select(x => new DirectoryInfo(x)).ToList();
                }
            }
            // The env-var path wins outright and is not checked against the virtual paths or for
            // existence.
            if (directory == null && !string.IsNullOrEmpty(pathFromEnvVars))
            {
                directory = new DirectoryInfo(pathFromEnvVars);
            }
            if (directory == null)
            {
                var defaultInboundDirectory = Constants.DefaultInboundDirectory;
                // Full paths are compared ignoring case, so a match selects
                // Constants.DefaultInboundDirectory itself rather than the lowercased virtual
                // path.
                if (paths.Any(x => string.Equals(x.FullName, defaultInboundDirectory.FullName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    directory = Constants.DefaultInboundDirectory;
                }
            }
            if (directory == null)
            {
                // E.g. between c:\b\restock and c:\a\restock the second is chosen, because
                // candidates are ordered by full path.
                directory = paths
                                .Where(x => string.Equals(x.Name, "restock", StringComparison.InvariantCultureIgnoreCase))
                                .OrderBy(x => x.FullName)
                                .FirstOrDefault();
            }
            if (directory == null)
            {
                // The list holds a single root, r:\, and the loop takes the first virtual path
                // equal to it, ignoring case.
                var specials = new List<string>
                {
                    @"r:\".ToLowerInvariant()
                };
                foreach (var special in specials.OrderBy(x => x))
                {
                    var found = paths.FirstOrDefault(x => string.Equals(x.FullName, special, StringComparison.InvariantCultureIgnoreCase));
                    if (found != null)
                    {
                        directory = found;
                        break;
                    }
                }
            }
            return directory;
        }
    }
}
