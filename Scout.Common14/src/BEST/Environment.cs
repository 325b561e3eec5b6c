/*
 * Finds a BEST installation on disk. Helper takes the back office folder from the
 * RESTOCK_BEST_PATH variable or fixed locations, then the Z folder beneath it with the most
 * recently written .mdb. FindZDirectory therefore needs the back office result first. Environment
 * has properties of these result types plus a version, and reports a POSInfo once all three are
 * set.
 */
using Scout.Common14;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Scout.Common14.BEST
{
    public class Environment
    {
        public string Version { get; set; }

        public System.IO.DirectoryInfo BackOfficeDirectory { get; set; }
        public string BackOfficeDirectoryFromEnvVars { get; set; }

        public System.IO.DirectoryInfo ZDirectory { get; set; }

        /// <summary>
        /// Returns null unless the version, the back office folder and the Z folder are all known.
        /// </summary>
        public POSInfo FindPOSInfo()
        {
            if (Version.IsRelevant()
                && BackOfficeDirectory != null
                && ZDirectory != null)
            {
                // Date is stamped in UTC at call time, so each call gives a new object.
                return new POSInfo
                {
                    Date = DateTime.UtcNow,
                    Name = Constants.Name,
                    Version = Version
                };
            }

            return null;
        }
    }

    public static class Helper
    {
        public static string DbFileExtension = "mdb";
        /// <summary>
        /// Built once when the type initializes, so a later change to DbFileExtension leaves this
        /// pattern as "*.mdb".
        /// </summary>
        public static string DbFileSearchPattern = "*." + DbFileExtension;

        public static string FindBackOfficeDirectoryFromEnvVar()
        {
            // Null when the variable is unset; FindBackOfficeDirectory then skips straight to the
            // fixed locations.
            return System.Environment.GetEnvironmentVariable("RESTOCK_BEST_PATH");
        }

        /// <summary>
        /// The environment variable wins only when it points to an existing folder; otherwise the
        /// fixed locations are tried in order.
        /// </summary>
        public static System.IO.DirectoryInfo FindBackOfficeDirectory(string pathFromEnvVars)
        {
            if (!string.IsNullOrEmpty(pathFromEnvVars))
            {
                var d = new DirectoryInfo(pathFromEnvVars);
                if (d.Exists)
                {
                    return d;
                }
            }


            var candidates = new List<string>();

            candidates.Add(Win32Helper.PathOf(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "BEST"));
            candidates.Add(@"C:\BEST");

            // The first existing folder wins, so the Program Files location is preferred over
            // C:\BEST.
            foreach (var c in candidates)
            {
                var d = new DirectoryInfo(c);
                if (d.Exists)
                {
                    return d;
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses the subfolder's "Z" directory whose newest .mdb, searched recursively, was
        /// written most recently. Z folders without any .mdb are ignored.
        /// </summary>
        public static System.IO.DirectoryInfo FindZDirectory(System.IO.DirectoryInfo backOfficeDirectory)
        {
            if (backOfficeDirectory == null || !backOfficeDirectory.Exists)
            {
                return null;
            }

            var candidates = new List<System.IO.DirectoryInfo>();

            // Only direct subfolders are checked, e.g. <back office>\Store1\Z, not deeper levels.
            foreach (var directory in backOfficeDirectory.GetDirectories())
            {
                var dir = new DirectoryInfo(Path.Combine(directory.FullName, "Z"));
                if (dir.Exists)
                {
                    candidates.Add(dir);
                }
            }

            // Max cannot meet an empty set because Where has already dropped Z folders without
            // .mdb files. On equal times the stable sort keeps the GetDirectories order, and no
            // candidate gives null.
            return candidates
                .Where(x => (x.GetFiles(DbFileSearchPattern, SearchOption.AllDirectories).Any()))
                .OrderByDescending(x => x.GetFiles(DbFileSearchPattern, SearchOption.AllDirectories).Max(y => y.LastWriteTimeUtc))
                .FirstOrDefault();
        }
    }
}
