/*
 * Wraps a running converter process, keeps its windows minimized on a timer, and drives its login
 * and conversion through window messages. The three state queries each enumerate the process's
 * windows again, and they are written so that, for the same set of windows, at most one of them
 * returns non-null. LogIn, AcceptInvalidCredentials and Convert each require their matching state
 * and throw otherwise. Button and command messages are posted, so these calls return before the
 * converter reacts, and the outcome has to be observed afterwards through the state queries or
 * WaitForIdle.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using Scout.Common14.MaitreD;

namespace Scout.Common14
{
    public class ConverterProcess
    {
        /// <summary>
        /// Raises Minimize on a thread-pool thread every millisecond, from construction until
        /// StopMinimizer is called or Kill disposes it.
        /// </summary>
        private System.Timers.Timer MinimizeTimer { get; set; }

        public Process Process { get; private set; }

        public ProcessExecutionInfo ProcessExecutionInfo { get; private set; }

        public readonly string MainWindowClassName = "convert_class";

        /// <summary>
        /// The login and error dialogs are matched by exact caption text, so these strings must
        /// equal the converter's window titles; the main window is matched by class name instead.
        /// </summary>
        public readonly string LoginWindowCaption = "Ouverture d'une session";

        public readonly string InvalidCredentialsWindowCaption = "Nom d'usager ou mot de passe invalide!";

        public ConverterProcess(Process process)
        {
            Process = process;

            ProcessExecutionInfo = new ProcessExecutionInfo(process);

            // Enabled is set in the initializer, so ticking begins at construction; StartMinimizer
            // is needed only to resume after StopMinimizer.
            MinimizeTimer = new System.Timers.Timer
            {
                AutoReset = true,
                Enabled = true,
                Interval = 1
            };

            MinimizeTimer.Elapsed += new ElapsedEventHandler(Minimize);
        }

        public void Kill()
        {
            if (Process == null)
            {
                throw new Exception("Unable to kill converter (Process == null).");
            }

            Process.Kill();

            Process.WaitForExit();                

            // The timer is disposed only after the process has exited, so StartMinimizer cannot be
            // used after Kill.
            MinimizeTimer.Dispose();
        }

        public void StartMinimizer()
        {
            MinimizeTimer.Start();
        }

        public void StopMinimizer()
        {
            MinimizeTimer.Stop();
        }

        /// <summary>
        /// On every tick, minimizes the main window of the process and of each process returned by
        /// GetChildProcesses, so windows opened later are also minimized.
        /// </summary>
        private void Minimize(Object source, ElapsedEventArgs e)
        {
            if (Process != null)
            {
                var mainWindowHandle = Process.MainWindowHandle;

                Win32.ShowWindow(mainWindowHandle, (int)Win32.Command.SW_MINIMIZE);

                foreach (var childProcess in Process.GetChildProcesses())
                {
                    var childMainWindowHandle = childProcess.MainWindowHandle;

                    Win32.ShowWindow(childMainWindowHandle, (int)Win32.Command.SW_MINIMIZE);
                }
            }
        }

        private WindowInfo GetMainWindow()
        {
            if (Process != null)
            {
                return Process.Windows(MainWindowClassName).FirstOrDefault();
            }

            return null;
        }

        private WindowInfo GetLoginWindow()
        {
            if (Process != null)
            {
                return Process.Windows(null, LoginWindowCaption).FirstOrDefault();
            }

            return null;
        }

        private WindowInfo GetInvalidCredentialsWindow()
        {
            if (Process != null)
            {
                return Process.Windows(null, InvalidCredentialsWindowCaption).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// The main state requires both dialogs to be absent. The login state requires the main
        /// window and the error dialog to be absent. The error state requires the login window to
        /// still be present. For example, a login window together with the error dialog yields only
        /// the error state.
        /// </summary>
        public WindowInfo GetMainState()
        {
            if (GetLoginWindow() == null && GetInvalidCredentialsWindow() == null)
            {
                return GetMainWindow();
            }

            return null;
        }

        public WindowInfo GetLoginState()
        {
            if (GetMainWindow() == null && GetInvalidCredentialsWindow() == null)
            {
                return GetLoginWindow();
            }

            return null;
        }

        public WindowInfo GetInvalidCredentialsState()
        {
            if (GetMainWindow() == null && GetLoginWindow() != null)
            {
                return GetInvalidCredentialsWindow();
            }

            return null;
        }

        public void LogIn(string username, string password)
        {
            var loginWindow = GetLoginState();

            if (loginWindow == null)
            {
                throw new Exception("Unable to get login window.");
            }

            // Edit boxes are ordered top to bottom, so the upper one receives the username and the
            // lower one the password; boxes without a rectangle are dropped before counting.
            var edits = loginWindow
                .Windows("Edit")
                .Where(x => x.Rectangle.HasValue)
                .OrderBy(x => x.Rectangle.Value.Top)
                .ToList();

            var buttons = loginWindow
                .Windows("Button", "OK")
                .ToList();

            // Throws when either count is wrong, before ElementAt could.
            if (edits.Count() != 2 || buttons.Count() != 1)
            {
                throw new Exception("Unable to find login window controls.");
            }

            var edit1 = edits.ElementAt(0);
            var edit2 = edits.ElementAt(1);

            var button = buttons.ElementAt(0);

            // SendMessage sets each text synchronously, so both fields are filled before the
            // button message below is queued.
            Win32.SendMessage(edit1.Handle, (int)Win32.Message.WM_SETTEXT, 0, username);
            Win32.SendMessage(edit2.Handle, (int)Win32.Message.WM_SETTEXT, 0, password);

            // The message is posted rather than sent, so LogIn returns without waiting. Success or
            // failure shows up later as the main state or the error state.
            Win32.PostMessage(button.Handle, (uint)0x0100, new IntPtr(13), new IntPtr(1));
        }

        public void AcceptInvalidCredentials()
        {
            var invalidCredentialsWindow = GetInvalidCredentialsState();

            if (invalidCredentialsWindow == null)
            {
                throw new Exception("Unable to get invalid credentials window.");
            }

            // The OK button is searched under the parent of the matched window, not under the
            // window itself.
            var buttons = invalidCredentialsWindow
                .Parent()
                .Windows("Button", "OK")
                .ToList();

            if (buttons.Count() != 1)
            {
                throw new Exception("Unable to find invalid credentials window controls.");
            }

            var button = buttons.ElementAt(0);

            Win32.PostMessage(button.Handle, (uint)0x0100, new IntPtr(13), new IntPtr(1));
        }

        public void Convert()
        {
            var mainWindow = GetMainState();

            if (mainWindow == null)
            {
                throw new Exception("Unable to get invalid main window.");
            }

            // The command is posted and the method returns immediately; it does not confirm that a
            // conversion started.
            Win32.PostMessage(mainWindow.Handle, (uint)0x0111, new IntPtr(15132), new IntPtr(0));
        }

        public bool WaitForIdle(TimeSpan timeout)
        {
            if (Process == null)
            {
                throw new Exception("Unable to WaitForIdle on converter (Process == null).");
            }

            // The timeout is converted to whole milliseconds, e.g. 30 seconds gives 30000. A span
            // beyond the Int32 millisecond range makes Convert.ToInt32 throw OverflowException.
            // The method returns false if the process is not idle in time.
            return Process.WaitForInputIdle(System.Convert.ToInt32(timeout.TotalMilliseconds));
        }
    }
}
