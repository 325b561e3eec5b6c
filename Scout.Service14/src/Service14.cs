using System.ServiceProcess;

namespace Scout.Service14
{
    /// <summary>
    /// The Windows service: it starts the worker launcher, which keeps the worker running.
    /// </summary>
    public class Service14 : ServiceBase
    {
        public const string Name = "Scout.Service14";

        private WorkerLauncher WorkerLauncher;

        public Service14()
        {
            ServiceName = Name;
        }

        public static void Main(string[] args)
        {
            Program.Main<Service14>(args);
        }

        protected override void OnStart(string[] args)
        {
            WorkerLauncher = new WorkerLauncher {Debug = Program.debug};
            WorkerLauncher.Launch();
        }
    }
}
