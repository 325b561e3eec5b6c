/*
 * Watches a folder and feeds its matching files, one at a time, to the OnFile handler on a
 * background thread. Each scan turns files into objects through the config's delegates, hashes
 * them, filters and sorts them, then digests each in order. Failures are counted per path in
 * Failures, which only the scan thread touches while it runs. Hashes caches each file's hash by
 * write time and length. Nothing is offered until Start is called, and Stop only asks the thread
 * to finish after the current file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace Scout.Common14.Pipe.Endpoint
{
    /// <summary>
    /// Scan calls these for each file. The provider makes an object from the file, and the hash
    /// handler receives that object with its hex SHA-256. The filter decides whether the object is
    /// kept, and the key and sort-key delegates order the kept ones.
    /// </summary>
    public delegate object Win32FileObjectProvider(FileInfo file);
    public delegate string Win32FileObjectKeyProvider(object @object);
    public delegate void Win32FileHashHandler(object @object, string hash);
    public delegate bool Win32FileObjectFilter(object @object);
    public delegate object Win32FileKeySorterSelector(FileInfo file, string key);

    public class Win32DirectoryWatcherConfig
    {
        public DirectoryInfo Directory { get; set; }
        public string Pattern { get; set; }
        public bool? UseCopy { get; set; }
        public bool? DeleteAfter { get; set; }
        public Win32FileObjectProvider FileObjectProvider { get; set; }
        public Win32FileObjectKeyProvider FileObjectKeyProvider { get; set; }
        public Win32FileHashHandler FileHashHandler { get; set; }
        public Win32FileObjectFilter FileObjectFilter { get; set; }
        public Win32FileKeySorterSelector FileKeySorterSelector { get; set; }
    }

    /// <summary>
    /// Hands each file of a directory to OnFile, in the order of its sort key, once it passes the
    /// filter. The directory is read again whenever it changes and every second, so a file whose
    /// digest failed is offered again; after MaxAttempts failures it goes to OnBlackFile.
    /// A whitelisted file is copied to Courtesy when set, then deleted when DeleteAfter is set.
    /// </summary>
    public class Win32DirectorySource : ISource, IEndpoint
    {
        /// <summary>
        /// The third FileDigestException for a path is the first to reach OnBlackFile; the first
        /// two are only recorded.
        /// </summary>
        public const int MaxAttempts = 3;

        public event Func<FileDigestData, FileDigestResult> OnFile;
        public event Func<BlackFileDigestData, FileBlacklistResult> OnBlackFile;

        public Win32DirectoryWatcherConfig Config { get; private set; }
        public DirectoryInfo Directory { get; set; }
        public DirectoryInfo Courtesy { get; set; }
        public bool UseCopy { get; set; }
        public bool DeleteAfter { get; set; }

        public bool IsStarted { get; private set; }
        public bool HasException { get { return Exception != null; } }
        public Exception Exception { get; private set; }

        private readonly Dictionary<string, List<FileDigestException>> Failures = new Dictionary<string, List<FileDigestException>>();
        private readonly Dictionary<string, Tuple<DateTime, long, string>> Hashes = new Dictionary<string, Tuple<DateTime, long, string>>();
        /// <summary>
        /// This event resets itself, so a burst of watcher events before the wait wakes only one
        /// extra scan.
        /// </summary>
        private readonly AutoResetEvent Changed = new AutoResetEvent(false);
        private FileSystemWatcher Watcher;
        private Thread Thread;
        /// <summary>
        /// Volatile so the scan thread sees a Stop made from another thread.
        /// </summary>
        private volatile bool Stopping;

        public Win32DirectorySource(Win32DirectoryWatcherConfig config)
        {
            Config = config;
            Directory = config.Directory;
            // Unset options mean false.
            UseCopy = config.UseCopy ?? false;
            DeleteAfter = config.DeleteAfter ?? false;
        }

        public void Start()
        {
            Stopping = false;
            Exception = null;
            IsStarted = true;
            // A background thread does not keep the process alive.
            Thread = new Thread(Run) { IsBackground = true };
            Thread.Start();
        }

        public void Stop()
        {
            Stopping = true;
            // Cuts the one-second wait short; Stop does not wait for the thread to end.
            Changed.Set();
        }

        /// <summary>
        /// Forgets the failure and the attempts so far, and starts again.
        /// </summary>
        public void Reset()
        {
            Stop();
            // Joining first means no Digest is using Failures while it is cleared. Hashes is kept,
            // so unchanged files are not read again.
            Thread?.Join();
            Failures.Clear();
            Start();
        }

        private void Run()
        {
            // Any exception from the watcher, a delegate, a copy or OnFile ends the loop and is
            // kept in Exception, and IsStarted goes back to false.
            try
            {
                Watcher = new FileSystemWatcher(Directory.FullName, Config.Pattern);
                FileSystemEventHandler signal = (s, e) => Changed.Set();
                Watcher.Created += signal;
                Watcher.Changed += signal;
                // Renamed uses a different handler type, so it needs its own lambda.
                Watcher.Renamed += (s, e) => Changed.Set();
                Watcher.EnableRaisingEvents = true;
                while (!Stopping)
                {
                    Scan();
                    // Returns early when signalled and otherwise after one second, so failed files
                    // are retried even when nothing changes.
                    Changed.WaitOne(1000);
                }
            }
            catch (Exception e)
            {
                Exception = e;
            }
            finally
            {
                Watcher?.Dispose();
                IsStarted = false;
            }
        }

        private void Scan()
        {
            var entries = new List<Win32DirectoryWatcherFileEntry>();
            foreach (var file in Directory.GetFiles(Config.Pattern))
            {
                var entry = new Win32DirectoryWatcherFileEntry { File = file, Object = Config.FileObjectProvider(file) };
                // Every file that matches the pattern is hashed and reported before the filter
                // runs.
                Config.FileHashHandler(entry.Object, HashOf(file));
                if (!Config.FileObjectFilter(entry.Object))
                {
                    continue;
                }
                entry.ObjectKey = entry.FileKey = Config.FileObjectKeyProvider(entry.Object);
                entry.SortKey = Config.FileKeySorterSelector(file, entry.FileKey);
                entries.Add(entry);
            }
            // OrderBy is stable, so files with equal sort keys keep the order GetFiles returned.
            // The keys must be comparable with one another.
            foreach (var entry in entries.OrderBy(x => x.SortKey))
            {
                // Checked between files, so Stop takes effect after the file being digested.
                if (Stopping)
                {
                    return;
                }
                Digest(entry);
            }
        }

        private void Digest(Win32DirectoryWatcherFileEntry entry)
        {
            var data = new FileDigestData { File = entry.File, Object = entry.Object, Key = entry.ObjectKey };
            if (UseCopy)
            {
                data.Copy = entry.File.CopyTo(Win32Helper.GetTempDirectory());
            }
            try
            {
                // With no handler, Result is null, so the file is neither counted as a failure nor
                // whitelisted. It is offered again on the next scan.
                entry.Result = OnFile?.Invoke(data);
            }
            finally
            {
                // The copy's folder is removed even when OnFile throws.
                data.Copy?.Directory.DeleteSafe();
            }

            if (entry.Result is FileDigestException exception)
            {
                List<FileDigestException> exceptions;
                if (!Failures.TryGetValue(entry.Path, out exceptions))
                {
                    Failures[entry.Path] = exceptions = new List<FileDigestException>();
                }
                exceptions.Add(exception);
                // The list is kept unless blacklisting succeeds, so OnBlackFile is called again on
                // every later failure. For example, the fourth failure passes four exceptions.
                if (exceptions.Count >= MaxAttempts && OnBlackFile?.Invoke(new BlackFileDigestData { File = entry.File, Object = entry.Object, Key = entry.ObjectKey, Exceptions = exceptions }) is BlacklistSuccessResult)
                {
                    Failures.Remove(entry.Path);
                }
            }
            else if (entry.Result is WhitelistResult)
            {
                // A success clears the count. The courtesy copy is made before the delete, so it
                // survives.
                Failures.Remove(entry.Path);
                if (Courtesy != null)
                {
                    Courtesy.CreateIfNotExisting();
                    entry.File.CopyTo(Courtesy);
                }
                if (DeleteAfter)
                {
                    entry.File.Delete();
                }
            }
        }

        /// <summary>
        /// A file is read again only when its write time or length has changed since its last hash.
        /// </summary>
        private string HashOf(FileInfo file)
        {
            Tuple<DateTime, long, string> known;
            // The cached hash is reused only when both the UTC write time and the length match.
            if (Hashes.TryGetValue(file.FullName, out known) && known.Item1 == file.LastWriteTimeUtc && known.Item2 == file.Length)
            {
                return known.Item3;
            }
            using (var sha = SHA256.Create())
            using (var stream = file.OpenRead())
            {
                // Lower-case hex with two characters per byte, 64 in all.
                var hash = string.Concat(sha.ComputeHash(stream).Select(x => x.ToString("x2")));
                Hashes[file.FullName] = Tuple.Create(file.LastWriteTimeUtc, file.Length, hash);
                return hash;
            }
        }
    }
}
