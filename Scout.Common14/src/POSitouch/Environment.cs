/*
 * Holds the parts of a POSitouch setup: back-office directory, config file and its parsed INI
 * data, startup and back-office executables, virtual paths, inbound directory, the env-var path
 * and the exception from probing the inbound directory. IsBackOfficeConfigDataDirtyAgainstFile
 * compares only the virtual path keys against the file on disk. FindPOSInfo turns this state into
 * a POSInfo, or null when too little was found.
 */
using Newtonsoft.Json;
using IniParser;
using IniParser.Model;
using System;
using System.Collections.Generic;
using System.IO;
using Scout.Common14.MaitreD;

namespace Scout.Common14.POSitouch
{
    public class Environment
    {
        public DirectoryInfo BackOfficeDirectory { get; set; }
        public FileInfo BackOfficeConfigFile { get; set; }
        public ExecutableInfo StartupProgram { get; set; }
        public ExecutableInfo BackOfficeProgram { get; set; }
        public IniData BackOfficeConfigData { get; set; }
        public KeyDataCollection VirtualPaths { get; set; }
        public DirectoryInfo InboundDirectory { get; set; }
        public string InboundPathFromEnvVars { get; set; }
        public Exception TouchInboundException { get; set; }

        public bool IsBackOfficeConfigDataDirtyAgainstFile()
        {
            var e = new List<Entry>();
            // Builds the keys VirtualPath00 through VirtualPath99 in the virtual section; i below
            // 10 gets a zero pad, so 7 becomes VirtualPath07 and 42 becomes VirtualPath42.
            for (var i = 0; i < 100; i++)
            {
                if (i < 10)
                {
                    e.Add(new Entry() {
                        Section = Constants.BackOfficeConfigVirtualSectionName,
                        Key = "VirtualPath0" + i.ToString()
                    });
                }
                else
                {
                    e.Add(new Entry()
                    {
                        Section = Constants.BackOfficeConfigVirtualSectionName,
                        Key = "VirtualPath" + i.ToString()
                    });
                }
            }
            // Only these 100 entries are compared with the file, so changes elsewhere in the INI
            // data are not reported; BackOfficeConfigFile must be set, since its FullName is read.
            if (BackOfficeConfigData.IsDirtyAgainst(BackOfficeConfigFile.FullName, e))
            {
                return true;
            }
            return false;
        }

        public POSInfo FindPOSInfo()
        {
            // A full back-office setup gives a POSInfo with the back-office executable's product
            // version, or null if that version is missing; otherwise a known inbound directory
            // that was probed without error gives one with no version; anything else returns null.
            if (BackOfficeDirectory != null
                && BackOfficeConfigFile != null
                && BackOfficeProgram != null)
            {
                var x = BackOfficeProgram;
                return new POSInfo()
                {
                    Date = DateTime.UtcNow,
                    Name = Constants.Name,
                    Version = x.Version?.ProductVersion
                };
            }
            else if (InboundDirectory != null
                && TouchInboundException == null)
            {
                return new POSInfo()
                {
                    Date = DateTime.UtcNow,
                    Name = Constants.Name,
                    Version = null
                };
            }
            return null;
        }
    }
}
