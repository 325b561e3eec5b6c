/*
 * Finds the back office config file that a running process uses by reading its command line. The
 * constructor first looks for an explicit config path argument. If that finds nothing, it looks
 * for a data directory argument and joins the config file name to it. BackOfficeConfigFile stays
 * null if neither gives an existing file with that name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Scout.Common14.MaitreD
{
    public class ProcessExecutionInfo : Scout.Common14.ProcessExecutionInfo
    {
        /// <summary>
        /// Null when no candidate path from the command line exists on disk.
        /// </summary>
        public FileInfo BackOfficeConfigFile { get; private set; }
        public ProcessExecutionInfo(Process process)
            : base(process)
        {
            this.BackOfficeConfigFile = null;
            if (this.BackOfficeConfigFile == null)
            {
                this.BackOfficeConfigFile = this.SearchConfigFile(Constants.BackOfficeConfigCommandLineArgumentPatterns, Constants.BackOfficeConfigName);
            }
            if (this.BackOfficeConfigFile == null)
            {
                this.BackOfficeConfigFile = this.SearchConfigInDataDirectory(Constants.BackOfficeDataDirectoryCommandLineArgumentPatterns, Constants.BackOfficeConfigName);
            }
        }
        public FileInfo SearchConfigFile(IEnumerable<string> patterns, string filename)
        {
            foreach (var pattern in patterns)
            {
                // Each pattern has a {0} slot that is filled with the file name before matching;
                // case is ignored.
                var regex = new System.Text.RegularExpressions.Regex(String.Format(pattern,filename), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var match = regex.Match(this.CommandLine);
                // Example: for "bo.exe /fC:\PROGRA~2\MICROS\BACKOF~1\bo.ini" the first pattern
                // matches everything after /f up to and including "\bo.ini", which gives that full
                // path.
                if (match.Success && match.Value.IsRelevant())
                {
                    var path = match.Value;
                    // One leading and one trailing double quote are removed, and a relative path
                    // is resolved against the process working directory.
                    if (path.StartsWith("\""))
                    {
                        path = path.Substring(1, path.Length - 1);
                    }
                    if (path.EndsWith("\""))
                    {
                        path = path.Substring(0, path.Length - 1);
                    }
                    if (!Path.IsPathRooted(path))
                    {
                        path = Path.Combine(this.WorkingDirectory.FullName, path);
                    }
                    var info = new FileInfo(path);
                    // A match is accepted only if the file exists and its name equals filename,
                    // ignoring case; otherwise the next pattern is tried.
                    if (info.Exists && String.Equals(info.Name, filename, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return info;
                    }
                }
            }
            return null;
        }
        public FileInfo SearchConfigInDataDirectory(IEnumerable<string> patterns, string filename)
        {
            foreach (var pattern in patterns)
            {
                // These patterns are used as given, without a file name slot.
                var regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var match = regex.Match(this.CommandLine);
                if (match.Success && match.Value.IsRelevant())
                {
                    var path = match.Value;
                    if (path.StartsWith("\""))
                    {
                        path = path.Substring(1, path.Length - 1);
                    }
                    if (path.EndsWith("\""))
                    {
                        path = path.Substring(0, path.Length - 1);
                    }
                    if (!Path.IsPathRooted(path))
                    {
                        path = Path.Combine(this.WorkingDirectory.FullName, path);
                    }
                    // The matched text is taken as a directory and the config file name is
                    // appended before the same existence and name check.
                    path = Path.Combine(path, filename);
                    var info = new FileInfo(path);
                    if (info.Exists && String.Equals(info.Name, filename, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return info;
                    }
                }
            }
            return null;
        }
    }
}
