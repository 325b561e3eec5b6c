/*
 * Abstract base for scouts that watch a local directory and track, through hash registries, which
 * artefacts and tickets are already known. The constructor connects a Win32DirectorySource to the
 * subclass's abstract callbacks for building objects, keys, hashes, filters, sort keys and file
 * handling. Start, Stop, Reset, IsStarted and HasException all pass through to that watcher.
 * Subclasses implement Adapt and Sync, and SyncHelper fills the registries either from disk or
 * from the S3 listing of the workspace.
 */
using Amazon.S3.Model;
using Scout.Common14;
using Scout.Common14.Aws;
using Scout.Common14.Pipe.Endpoint;
using Scout.Worker14.Jobs;
using System;
using System.IO;

namespace Scout.Worker14.Scouting {
    public abstract class Scout<TArtefact, TTicket, TAdaptation> : IScout
        where TArtefact : S3Info
        where TTicket : S3Info
        where TAdaptation : AdaptationResume {

        public DateTime? Date {
            get;
            private set;
        }

        public abstract void Adapt(Environment environment, JobContext context, AwsHelper awsHelper);

        public abstract void Sync(JobContext context, AwsHelper awsHelper);

        public HashRegistry Artefacts { get; set; }
        public HashRegistry Tickets { get; set; }

        public TAdaptation AdaptationResume { get; set; }

        public AwsContext AwsContext {
            get;
            set;
        }
        public AwsWorkspace AwsWorkspace {
            get;
            set;
        }
        public Win32DirectorySource DirectoryWatcher { get; set; }
        protected Action Save { get; set; }

        public ScoutConfig Config { get; set; }

        /// <summary>
        /// The discriminant keeps the registry files of different scouts apart. It gets the
        /// suffixes "-artefacts" and "-tickets", and each result is hashed into a file name.
        /// </summary>
        public Scout(ScoutConfig config, Action save, AwsContext awsContext, AwsWorkspace awsWorkspace, string fsDiscriminant) {
            Date = DateTime.UtcNow;
            AwsContext = awsContext;
            AwsWorkspace = awsWorkspace;
            Save = save;
            Config = config;

            Artefacts = new HashRegistry(fsDiscriminant + "-artefacts");
            Tickets = new HashRegistry(fsDiscriminant + "-tickets");

            // The watcher only holds delegates to the abstract members here; their subclass
            // implementations run when the watcher calls them.
            DirectoryWatcher = new Win32DirectorySource(new Win32DirectoryWatcherConfig() {
                Directory = config.Directory,
                Pattern = config.Pattern,
                UseCopy = config.UseCopy,
                DeleteAfter = config.DeleteAfter,

                FileObjectProvider = new Win32FileObjectProvider(GetObject),
                FileObjectKeyProvider = new Win32FileObjectKeyProvider(GetObjectKey),
                FileHashHandler = new Win32FileHashHandler(HandleHash),
                FileObjectFilter = new Win32FileObjectFilter(Filter),
                FileKeySorterSelector = new Win32FileKeySorterSelector(SortKeySelector)
            });

            DirectoryWatcher.OnFile += OnFile;
            DirectoryWatcher.OnBlackFile += OnBlackFile;
        }

        /// <summary>
        /// True only when AdaptationResume is set and Adapted is true. A null resume or a null flag
        /// gives false.
        /// </summary>
        public bool CanStart {
            get {
               return AdaptationResume?.Adapted ?? false;
            }
        }
        public bool IsStarted {
            get {
                return DirectoryWatcher.IsStarted;
            }
        }

        public void Start() {
            DirectoryWatcher.Start();
        }

        public void Stop() {
            DirectoryWatcher.Stop();
        }

        public void Reset() {
            DirectoryWatcher.Reset();
        }

        public bool HasException {
            get {
                return DirectoryWatcher.HasException;
            }
        }

        /// <summary>
        /// When maxAge is given, context.Date must have a value, because .Value is read.
        /// </summary>
        protected void SyncHelper(JobContext context, AwsHelper awsHelper, string shapeName, TimeSpan? maxAge = null) {
            const int retries = 1;
            const bool useTicket = true;
            var emptyArtefacts = false;
            var emptyTickets = false;

            // With retries fixed at 1 and useTicket fixed at true, each registry is loaded when
            // its file exists and is otherwise marked to be rebuilt.
            if (retries > 0 && Artefacts.Exists) {
                Artefacts.Load();
                if (maxAge != null) {
                    Artefacts.DeleteOlderThan(context.Date.Value, maxAge.Value);
                    Artefacts.Save();
                }
            } else {
                emptyArtefacts = true;
            }

            if (useTicket && Tickets.Exists) {
                Tickets.Load();
                if (maxAge != null) {
                    Tickets.DeleteOlderThan(context.Date.Value, maxAge.Value);
                    Tickets.Save();
                }
            } else {
                emptyTickets = true;
            }

            // Rebuilding starts from an empty registry, which also sets Dirty, so the Save calls
            // below write the file.
            if (emptyArtefacts || emptyTickets) {
                if (emptyArtefacts) {
                    Artefacts.Empty();
                }
                if (emptyTickets) {
                    Tickets.Empty();
                }

                var objects = AwsWorkspace.Artefacts_and_Tickets();
                var artefactEnding = "." + shapeName + ".artefact";
                var ticketEnding = "." + shapeName + ".ticket";
                // Matching ignores case and uses the shape name. For a shape name x, keys ending
                // in ".x.artefact" go to Artefacts and keys ending in ".x.ticket" go to Tickets;
                // all other objects are skipped. A registry that was loaded from disk is not
                // changed here.
                foreach (var obj in objects) {
                    if (emptyArtefacts && obj.Key.EndsWith(artefactEnding, StringComparison.InvariantCultureIgnoreCase)) {
                        Artefacts.Add(obj);
                    } else if (emptyTickets && obj.Key.EndsWith(ticketEnding, StringComparison.InvariantCultureIgnoreCase)) {
                        Tickets.Add(obj);
                    }
                }

                if (emptyArtefacts) {
                    if (maxAge != null) {
                        Artefacts.DeleteOlderThan(context.Date.Value, maxAge.Value);
                    }
                    Artefacts.Save();
                }

                if (emptyTickets) { 
                    if (maxAge != null) {
                        Tickets.DeleteOlderThan(context.Date.Value, maxAge.Value);
                    }
                    Tickets.Save();
                }
            }
        }

        protected abstract object GetObject(FileInfo file);

        protected abstract string GetObjectKey(object @object);

        protected abstract void HandleHash(object @object, string hash);

        protected abstract bool Filter(object @object);

        protected abstract object SortKeySelector(FileInfo file, string key);

        protected abstract FileDigestResult OnFile(FileDigestData data);

        protected abstract FileBlacklistResult OnBlackFile(BlackFileDigestData data);

    }
}
