/*
 * Job worker that publishes status over named pipes. It serves a WorkerInfo snapshot through a
 * pipe server and exposes the context and mirror-table requests held on JobWorker.Context through
 * two pipe clients. Start creates and starts the three pipes, adds a console trace listener and
 * assigns Config to the job context before the base worker starts.
 */
using System;
using System.Diagnostics;
using Amazon.S3;
using Newtonsoft.Json.Linq;
using Scout.Common14;
using Scout.Common14.Aws;
using Scout.Common14.BEST;
using Scout.Common14.IPC;
using Scout.Common14.Micros;
using Scout.Common14.MaitreD;
using Scout.Common14.POSitouch;
using Scout.Common14.Veloce;
using Scout.Worker14.Jobs;
using Scout.Worker14.Scouting.MaitreD;
using Scout.Worker14.Scouting.POSitouch;

using System.IO.Pipes;
using System.Reflection;

namespace Scout.Worker14 {
    public class Worker : JobWorkerWorker<Config, Job, JobWorker, JobContext, Start> {

        private WorkerInfo LatestWorkerInfo;
        /// <summary>
        /// Each read builds a new snapshot and stores it as LatestWorkerInfo. When no job is
        /// running, Job, Status, UserStatus and CanConfigure fall back to the previous snapshot, so
        /// the last job's state stays visible. MirrorTableAvailable is true only when the current
        /// POS name equals the MaitreD constant. Version is taken from the executing assembly.
        /// </summary>
        private WorkerInfo WorkerInfo {
            get {
                var runningJob = JobWorker?.CurrentJob;
                WorkerInfo result = new WorkerInfo () {
                    Id = JobWorker?.Context?.Config?.Scout?.Id, 
                    Job = runningJob?.GetType()?.Name ?? LatestWorkerInfo?.Job,  
                    Status = runningJob?.Status ?? LatestWorkerInfo?.Status,  
                    UserStatus = runningJob?.MetaStatus ?? LatestWorkerInfo?.UserStatus,  
                    FloorInterfaceMessage = null, 
                    CanConfigure = runningJob?.CanConfigure ?? LatestWorkerInfo?.CanConfigure,
                    Context = JobWorker?.Context?.Config?.Context?.Id,
                    Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    MirrorTableAvailable = JobWorker?.Context?.POS?.Name == global::Scout.Common14.MaitreD.Constants.Name,
                    MirrorTable = JobWorker?.Context?.Config?.Scout?.Courtesy,
                    POS = JobWorker?.Context?.POS
                };
                LatestWorkerInfo = result;
                return result;
            }
        }
        private PipeServer<WorkerInfo> WorkerInfoPipe;

        /// <summary>
        /// Both request properties read and write JobWorker.Context directly, so JobWorker and its
        /// Context must exist before the pipe clients use them.
        /// </summary>
        public WorkerContextRequest WorkerContextRequest {
            get {
                return JobWorker.Context.ContextRequest;
            }
            set {
                JobWorker.Context.ContextRequest = value;
            }
        }        
        private PipeClient<WorkerContextRequest> WorkerContextRequestPipe;

        public WorkerMirrorTableRequest WorkerMirrorTableRequest {
            get {
                return JobWorker.Context.MirrorTableRequest;
            }
            set {
                JobWorker.Context.MirrorTableRequest = value;
            }
        }        
        private PipeClient<WorkerMirrorTableRequest> WorkerMirrorTableRequestPipe;

        public override void Start() {

            // The pipe lambdas read the properties at call time, so peers always get current
            // values rather than a copy taken at Start.
            WorkerInfoPipe = new PipeServer<WorkerInfo>("restock.posadapter.b7c1ce2c-653d-4fa3-b81b-f12f0575ba1d", () => {
                return WorkerInfo;
            });
            WorkerInfoPipe.Start();

            WorkerContextRequestPipe = new PipeClient<WorkerContextRequest>("restock.posadapter.bded20c1-2d01-4230-a61e-ee7377e71fc0", () => {
                return WorkerContextRequest;
            });
            WorkerContextRequestPipe.Start();

            WorkerMirrorTableRequestPipe = new PipeClient<WorkerMirrorTableRequest>("restock.posadapter.67d340e5-de87-4c1c-aef2-46285e80c609", () => {
                return WorkerMirrorTableRequest;
            });
            WorkerMirrorTableRequestPipe.Start();

            // With the argument true, ConsoleTraceListener writes to the standard error stream.
            var consoleTrace = new ConsoleTraceListener(true);
            Trace.Listeners.Add(consoleTrace);

            // Config must be on the job context before base.Start, so that jobs started by the
            // base worker can read it.
            JobWorker.Context.Config = Config;
            
            base.Start();
        }
    }
}
