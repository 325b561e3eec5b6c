/*
 * Wraps a running invoice extractor and drives its single dialog window. Configure fills the
 * source and destination folders, Extract posts to its Extract button, and WaitForExit waits for
 * the run to end. The main window is searched again by class name on every call, so each method
 * works on the current windows. There is no minimizer here, and Kill only terminates the process
 * and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Scout.Common14.MaitreD;

namespace Scout.Common14
{
    public class InvoiceExtractorProcess
    {
        public Process Process { get; private set; }

        public ProcessExecutionInfo ProcessExecutionInfo { get; private set; }

        public readonly string MainWindowClassName = "#32770";

        public InvoiceExtractorProcess(Process process)
        {
            Process = process;

            ProcessExecutionInfo = new ProcessExecutionInfo(process);
        }

        public void Kill()
        {
            if (Process == null)
            {
                throw new Exception("Unable to kill invoiceextractor (Process == null).");
            }

            Process.Kill();

            Process.WaitForExit();                
        }

        private WindowInfo GetMainWindow()
        {
            if (Process != null)
            {
                return Process.Windows(MainWindowClassName).FirstOrDefault();
            }

            return null;
        }

        public WindowInfo GetMainState()
        {
            if (GetMainWindow() != null)
            {
                return GetMainWindow();
            }

            return null;
        }

        public bool WaitForIdle(TimeSpan timeout)
        {
            if (Process == null)
            {
                throw new Exception("Unable to WaitForIdle on invoiceextractor (Process == null).");
            }

            // The timeout is rounded to whole milliseconds; a span beyond the Int32 range makes
            // Convert.ToInt32 throw OverflowException.
            return Process.WaitForInputIdle(Convert.ToInt32(timeout.TotalMilliseconds));
        }

        public void Configure(DirectoryInfo source, DirectoryInfo destination)
        {
            var mainWindow = GetMainWindow();

            if (mainWindow == null)
            {
                throw new Exception("Unable to get main window.");
            }

            // Ordered top to bottom, the first edit box is taken as the source folder and the
            // second as the destination. With fewer than two boxes, ElementAt throws
            // ArgumentOutOfRangeException.
            var edits = mainWindow
                .Windows("Edit")
                .Where(x => x.Rectangle.HasValue)
                .OrderBy(x => x.Rectangle.Value.Top)
                .ToList();

            // Source Folder
            Win32.SendMessage(edits.ElementAt(0).Handle, (int)Win32.Message.WM_SETTEXT, 0, source.FullName);

            // Destination Folder
            Win32.SendMessage(edits.ElementAt(1).Handle, (int)Win32.Message.WM_SETTEXT, 0, destination.FullName);
        }

        public void Extract()
        {
            var mainWindow = GetMainWindow();

            if (mainWindow == null)
            {
                throw new Exception("Unable to get main window.");
            }

            // Only a button whose text matches Extract is used; if none is found, the method
            // throws instead of posting.
            var extractButton = mainWindow.Windows("Button", "Extract").FirstOrDefault();

            if (extractButton == null)
            {
                throw new Exception("Unable to find main window extract button.");
            }

            // The message is posted, so Extract returns before extraction runs; WaitForExit is the
            // way to observe completion.
            Win32.PostMessage(extractButton.Handle, (uint)0x0100, new IntPtr(13), new IntPtr(1));
        }

        public bool WaitForExit(TimeSpan timeout)
        {
            if (Process == null)
            {
                throw new Exception("Unable to WaitForExit on invoiceextractor (Process == null).");
            }

            // Returns false if the process is still running when the timeout passes.
            return Process.WaitForExit(Convert.ToInt32(timeout.TotalMilliseconds));
        }
    }
}
