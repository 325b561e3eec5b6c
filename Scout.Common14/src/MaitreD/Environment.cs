/*
 * Holds the discovered locations and parsed configuration of a back office install, and decides
 * from them whether a POS can be reported. Config data and the floor interface directory are kept
 * as stacks: each assignment pushes and each read peeks, so earlier values stay underneath as
 * history. The wrapper properties are JSON-ignored, so only the stacks serialize. FindPOSInfo
 * reads all the location fields together, and IsDirty asks the two config files.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Scout.Common14.MaitreD
{
    public class Environment
    {
        public String BackOfficeConfigFileFromEnvVars { get; set; }
        public FileInfo BackOfficeConfigFile { get; set; }
        public DirectoryInfo ProgramDirectory { get; set; }
        public DirectoryInfo DataDirectory { get; set; }
        public DirectoryInfo ArchiveDirectory { get; set; }
        
        // Floor interface related
        public Stack<CustomIniData> BackOfficeConfigData_Stack { get; set; } = new Stack<CustomIniData>();
        /// <summary>
        /// The latest assignment wins and older ones stay beneath it. Assigning null pushes a null,
        /// which hides every older value until it is popped.
        /// </summary>
        [JsonIgnore]
        public CustomIniData BackOfficeConfigData
        {
            get
            {
                // Goes through PeekOrDefault rather than Peek, because Stack.Peek on an empty
                // stack throws InvalidOperationException.
                return BackOfficeConfigData_Stack.PeekOrDefault();
            }
            set
            {
                BackOfficeConfigData_Stack.Push(value);
            }
        }
        /// <summary>
        /// Uses the same push-on-set, peek-on-get scheme as the back office config data.
        /// </summary>
        public Stack<DirectoryInfo> FloorInterfaceDirectory_Stack { get; set; } = new Stack<DirectoryInfo>();
        [JsonIgnore]
        public DirectoryInfo FloorInterfaceDirectory
        {
            get
            {
                return FloorInterfaceDirectory_Stack.PeekOrDefault();
            }
            set
            {
                FloorInterfaceDirectory_Stack.Push(value);
            }
        }
        [JsonIgnore]
        public DirectoryInfo FloorInterfaceDirectoryCandidate { get; set; }
        /// <summary>
        /// Computed on every read from the machine-wide application data folder plus a fixed
        /// relative path with Windows backslashes. The directory is neither created nor checked
        /// here.
        /// </summary>
        [JsonIgnore]
        public static DirectoryInfo FriendlyFloorInterfaceDirectory
        {
            get
            {
                var x = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                var path = Path.Combine(x, "RESTOCK\\POSAdapter\\MaitreD\\FloorInterface");
                var directory = new DirectoryInfo(path);
                return directory;
            }
        }

        /// <summary>
        /// Starts empty rather than null, and FindPOSInfo needs at least one entry.
        /// </summary>
        public IEnumerable<ExecutableInfo> BackOfficeExecutables { get; set; } = new List<ExecutableInfo>();
        // Path to the TableManagement.ini file in the data directory
        public FileInfo TableManagementConfigFile { get; set; }
        public Stack<CustomIniData> TableManagementConfigData_Stack { get; set; } = new Stack<CustomIniData>();
        [JsonIgnore]
        public CustomIniData TableManagementConfigData { 
            get  
            {
                return TableManagementConfigData_Stack.PeekOrDefault();
            }
            set
            {
                TableManagementConfigData_Stack.Push(value);
            }
        }

        /// <summary>
        /// Returns a POSInfo only when every location is set and exists, config data is loaded and
        /// some executable is known; otherwise it returns null. The POS is the first executable
        /// named exactly bosrv.exe (case-sensitive) whose product name equals Constants.Name
        /// ignoring case. The version reported is that file's product version, stamped with the
        /// current UTC time.
        /// </summary>
        public POSInfo FindPOSInfo()
        {
            if (
                BackOfficeConfigFile != null &&
                BackOfficeConfigFile.Exists &&
                BackOfficeConfigData != null &&
                ProgramDirectory != null &&
                ProgramDirectory.Exists &&
                DataDirectory != null &&
                DataDirectory.Exists &&
                ArchiveDirectory != null &&
                ArchiveDirectory.Exists &&
                BackOfficeExecutables != null &&
                BackOfficeExecutables.Any()
            )
            {
                var x = BackOfficeExecutables.FirstOrDefault(y => { return y.Executable.Name == "bosrv.exe"; });
                if (x != null && String.Equals(x.Version.ProductName, Constants.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    var posInfo = new POSInfo
                    {
                        Date = DateTime.UtcNow,
                        Name = Constants.Name,
                        Version = x.Version.ProductVersion
                    };
                    return posInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// True if either config file reports IsDirty. The back office file is asked first, so a
        /// true there skips the TableManagement check.
        /// </summary>
        public Boolean IsDirty()
        {
            if (BackOfficeConfigFile.IsDirty())
            {
                return true;
            }

            if (TableManagementConfigFile.IsDirty())
            {
                return true;
            }

            return false;
        }
    }
}
