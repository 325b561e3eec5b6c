/*
 * Keeps one running copy per named mutex. The first copy builds App and runs a formless message
 * loop. A later copy instead serves one "OpenForm" message on a named pipe for up to five seconds,
 * then exits. Nothing runs unless the "active" setting allows it or the arguments include "d".
 */
using System;
using System.Linq;
using System.Configuration;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO.Pipes;

using Scout.Common14.IPC;

namespace Scout.App14
{
    public static class Program
    {
        private static readonly Boolean DefaultActive = true;
        private static App Coordinator;
        /// <summary>
        /// Every process of the app uses this mutex name, which is how a second copy detects the
        /// first.
        /// </summary>
        private static Mutex mutex = new Mutex(true, "dcbb995a-70cf-43bc-b27c-e844e8263067");

        [STAThread]
        public static void Main(String[] args)
        {
            StartSafe(args);
        }

        static void StartSafe(String[] args)
        {
            if (Active || (args != null && args.Contains("d")))
            {
                try
                {
                    // With a zero timeout this returns at once, true only if this process now owns
                    // the mutex.
                    if (mutex.WaitOne(TimeSpan.Zero, true))
                    {
                        try
                        {
                            Start();
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                    else
                    {
                        Queue<String> messages = new Queue<String>();
                        messages.Enqueue("OpenForm");
                        var server = new PipeServer<Scout.Common14.CoreMessage>("restock.posadapter.6bdcf81d-6e08-4669-9c08-2505c824ae50", () => { return new Scout.Common14.CoreMessage() { Message = messages.Dequeue() }; });
                        server.Start();
                        DateTime start = DateTime.UtcNow;
                        // Spins until the server has written the message (LastWrite set) or five
                        // seconds pass.
                        while (server.LastWrite == null && DateTime.UtcNow - start < new TimeSpan(0, 0, 5))
                        { }
                        server.Stop();
                    }
                }
                catch (AbandonedMutexException)
                {
                    // Ownership passes to this thread when the previous owner ended without
                    // releasing, so this copy runs, then releases it.
                    Start();
                    mutex.ReleaseMutex();
                }
            }
        }

        static void Start()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Coordinator = new App();
            // Runs the message loop with no main form, so the process stays up until the loop is
            // ended; Coordinator keeps App referenced meanwhile.
            Application.Run();
        }

        static Boolean Active
        {
            get
            {
                try
                {
                    Boolean active;
                    // A missing, unparsable or unreadable setting falls back to DefaultActive;
                    // TryParse accepts "true" or "false" in any letter case.
                    if (Boolean.TryParse(ConfigurationManager.AppSettings["active"], out active))
                        return active;
                }
                catch { }
                return DefaultActive;
            }
        }
    }
}
