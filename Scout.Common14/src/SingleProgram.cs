using System;
using System.IO;

namespace Scout.Common14
{
    /// <summary>
    /// Runs one copy of a worker per id: it loads the config from the folder and runs the worker,
    /// while a second copy returns at once. The guard is a lock on a file of the config folder,
    /// which every process sees, unlike a named mutex under Mono.
    /// </summary>
    public class SingleProgram<TWorker, TConfig> where TWorker : new() where TConfig : WorkerConfig, new()
    {
        public Guid Id { get; private set; }
        private readonly System.Environment.SpecialFolder Folder;
        private readonly string Path;
        private readonly string[] Args;

        public SingleProgram(Guid id, System.Environment.SpecialFolder folder, string path, string[] args)
        {
            Id = id;
            Folder = folder;
            Path = path;
            Args = args;
        }

        public void Start()
        {
            var directory = new DirectoryInfo(System.IO.Path.Combine(System.Environment.GetFolderPath(Folder), Path));
            directory.CreateIfNotExisting();
            using (var guard = new FileStream(System.IO.Path.Combine(directory.FullName, Id + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                try
                {
                    guard.Lock(0, 1);
                }
                catch (IOException)
                {
                    return;
                }

                var config = new TConfig();
                config.Load(Folder, Path);
                config.LoadFromArgs(Args);

                dynamic worker = new TWorker();
                worker.Config = config;
                worker.Start();
            }
        }
    }
}
