using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Scout.Common14
{
    /// <summary>
    /// Moves the dialog window (class "#32770") that the owner's thread opens next, once it shows,
    /// relative to the owner. It looks on each of the owner's next messages, up to 10 times, until
    /// disposed. Where user32 can't be had, the dialog is left as it is.
    /// </summary>
    public abstract class WinDialog : IDisposable
    {
        private delegate bool EnumThreadWndProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumThreadWindows(int threadId, EnumThreadWndProc callback, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        private readonly Control owner;
        private int tries;
        private bool disposed;

        protected WinDialog(Control owner)
        {
            this.owner = owner;
            owner.BeginInvoke(new MethodInvoker(FindDialog));
        }

        /// <summary>
        /// The dialog's new bounds from its current ones and the owner's.
        /// </summary>
        protected abstract Rectangle Place(Rectangle dialog, Rectangle owner);

        private void FindDialog()
        {
            if (disposed || tries++ >= 10) return;
            try
            {
                var found = false;
                EnumThreadWindows(GetCurrentThreadId(), (hWnd, lParam) =>
                {
                    var className = new StringBuilder(260);
                    GetClassName(hWnd, className, className.Capacity);
                    if (className.ToString() != "#32770") return true;

                    RECT rect;
                    GetWindowRect(hWnd, out rect);
                    var bounds = Place(Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom), owner.Bounds);
                    MoveWindow(hWnd, bounds.X, bounds.Y, bounds.Width, bounds.Height, true);
                    found = true;
                    return false;
                }, IntPtr.Zero);
                if (!found) owner.BeginInvoke(new MethodInvoker(FindDialog));
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    /// <summary>
    /// Puts the dialog's top-left corner at PreferredOffset from the owner's.
    /// </summary>
    public class OffsetWinDialog : WinDialog
    {
        public Point PreferredOffset { get; set; }

        public OffsetWinDialog(Control owner) : base(owner) { }

        protected override Rectangle Place(Rectangle dialog, Rectangle owner)
        {
            return new Rectangle(owner.X + PreferredOffset.X, owner.Y + PreferredOffset.Y, dialog.Width, dialog.Height);
        }
    }

    /// <summary>
    /// Gives the dialog PreferredSize, keeping its position.
    /// </summary>
    public class SizeWinDialog : WinDialog
    {
        public Size PreferredSize { get; set; }

        public SizeWinDialog(Control owner) : base(owner) { }

        protected override Rectangle Place(Rectangle dialog, Rectangle owner)
        {
            return new Rectangle(dialog.Location, PreferredSize);
        }
    }
}
