/*
 * Turns change notifications for one file into a flag: Start watches the file's directory,
 * filtered to its name, and every event sets Dirty, which only callers reset. Stop disposes the
 * watcher, so later changes leave Dirty as it is.
 */
using System.IO;

namespace Scout.Common14
{
    /// <summary>
    /// Marks a file Dirty whenever it is written, created, renamed or deleted while started.
    /// </summary>
    public class Win32FileWriteWatcher
    {
        public string Path { get; private set; }
        public bool Started { get; private set; }
        public bool Dirty { get; set; }

        private FileSystemWatcher Watcher;

        public Win32FileWriteWatcher(string path)
        {
            Path = path;
        }

        public void Start()
        {
            Watcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(Path), System.IO.Path.GetFileName(Path));
            FileSystemEventHandler dirty = (s, e) => Dirty = true;
            Watcher.Changed += dirty;
            Watcher.Created += dirty;
            Watcher.Deleted += dirty;
            // Renamed takes a RenamedEventHandler, so the shared FileSystemEventHandler can't be
            // added to it and a separate lambda does the same work.
            Watcher.Renamed += (s, e) => Dirty = true;
            Watcher.EnableRaisingEvents = true;
            Started = true;
        }

        public void Stop()
        {
            Watcher?.Dispose();
            Watcher = null;
            Started = false;
        }
    }
}
