/*
 * Holds the state that the chained jobs pass to one another: the worker config, the AWS context,
 * workspace and directives, the scanned environment and its scan count, the POS info, the API
 * clients, the scouts, and the file watchers. Jobs read and replace these members directly, so a
 * value set by one step is what the next step sees.
 */
using System;
using System.Collections.Generic;
using w = Scout.Common14;

namespace Scout.Worker14.Jobs
{
    public class JobContext : Scout.Common14.JobContext<Job, JobWorker, JobContext>
    { 
        public w.WorkerConfig Config { get; set; }
        public w.Win32Workspace Win32Workspace { get; set; }
        public AwsContext AwsContext { get; set; }
        public AwsWorkspace AwsWorkspace { get; set; }
        public AwsDirectives AwsDirectives { get; set; }
        public Environment Environment { get; set; }
        public int EnvironmentScans { get; set; }
        public w.POSInfo POS { get; set; }
        public Scout.Common14.Micros.ApiClient MicrosApiClient { get; set; }
        public Scout.Common14.Micros.ApiClient MicrosApiProxyClient { get; set; }
        public Scout.Common14.BEST.ApiClient BESTApiClient { get; set; }

        /// <summary>
        /// Scouts and FileWatchers start as empty lists, while the three named watchers stay null
        /// until a job assigns them.
        /// </summary>
        public List<Scouting.IScout> Scouts = new List<Scouting.IScout>();

        public List<w.Win32FileWriteWatcher> FileWatchers = new List<w.Win32FileWriteWatcher>();
        public w.Win32FileWriteWatcher BackOfficeConfigFileWatcher;
        public w.Win32FileWriteWatcher TableManagementConfigFileWatcher;
        public w.Win32FileWriteWatcher POSitouch_BackOfficeConfigFileWatcher;

        public w.WorkerContextRequest ContextRequest = new w.WorkerContextRequest();
        public Guid? LastContextAttempted { get; set; }

        /// <summary>
        /// Paired with LastMirrorTableAttempted: WorkerConfig_Start applies a request's path only
        /// when it differs from the last path attempted.
        /// </summary>
        public w.WorkerMirrorTableRequest MirrorTableRequest = new w.WorkerMirrorTableRequest();
        public string LastMirrorTableAttempted { get; set; }

    }
}
