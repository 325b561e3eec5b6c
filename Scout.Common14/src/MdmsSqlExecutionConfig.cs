/*
 * Holds connection settings and directory paths for an mdmssql run, and prepares the SQLBRIDGE
 * folder under DataDirectory. The log and directory paths are rebuilt from DataDirectory on every
 * access, so a null DataDirectory makes them throw from Path.Combine. CleanUp resets the bridge
 * folder to an empty SQLBRIDGE that contains empty BACKUP and ERROR folders. AddFile then copies
 * input files into it.
 */
using System;
using System.IO;

namespace Scout.Common14
{
    public class MdmsSqlExecutionConfig
    {
        public string Server { get; set; }

        public int Port { get; set; }

        public string User { get; set; }

        public string Pass { get; set; }

        public string Database { get; set; }

        public string DataDirectory { get; set; }

        public string ProgramDirectory { get; set; }

        public string f { get; set; }
        public string r { get; set; }
        public string s { get; set; }

        public FileInfo LogFile
        {
            get
            {
                return new FileInfo(Path.Combine(DataDirectory, "LOG\\MDMSSQL.log"));
            }
        }

        public DirectoryInfo SQLBridgeDirectory
        {
            get
            {
                return new DirectoryInfo(System.IO.Path.Combine(DataDirectory, "SQLBRIDGE"));
            }
        }

        public DirectoryInfo SQLBridgeBackupDirectory
        {
            get
            {
                return new DirectoryInfo(System.IO.Path.Combine(SQLBridgeDirectory.FullName, "BACKUP"));
            }
        }

        public DirectoryInfo SQLBridgeErrorDirectory
        {
            get
            {
                return new DirectoryInfo(System.IO.Path.Combine(SQLBridgeDirectory.FullName, "ERROR"));
            }
        }

        public void CleanUp()
        {
            var directory = SQLBridgeDirectory;
            var file = LogFile;

            try
            {
                if (directory.Exists)
                {
                    directory.Delete(true);

                    // The held DirectoryInfo caches Exists, so Refresh is needed for this loop to
                    // see the deletion; the loop spins until the directory is gone.
                    while (directory.Exists)
                    {
                        directory.Refresh();
                    }
                }

                directory.Create();

                // BACKUP and ERROR sit inside SQLBRIDGE, so the recursive delete above has
                // normally removed them, and these branches then only create them. Each property
                // access builds a fresh DirectoryInfo.
                if (SQLBridgeBackupDirectory.Exists)
                {
                    SQLBridgeBackupDirectory.Delete(true);

                    while (SQLBridgeBackupDirectory.Exists)
                    {
                        SQLBridgeBackupDirectory.Refresh();
                    }
                }

                SQLBridgeBackupDirectory.Create();

                if (SQLBridgeErrorDirectory.Exists)
                {
                    SQLBridgeErrorDirectory.Delete(true);

                    while (SQLBridgeErrorDirectory.Exists)
                    {
                        SQLBridgeErrorDirectory.Refresh();
                    }
                }

                SQLBridgeErrorDirectory.Create();
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to clear SQLBridge directory.", ex);
            }
        }

        public void AddFile(FileInfo file)
        {
            // SQLBRIDGE must already exist, as CleanUp ensures. A file with the same name is
            // overwritten.
            file.CopyTo(Path.Combine(SQLBridgeDirectory.FullName, file.Name), overwrite: true);
        }
    }
}
