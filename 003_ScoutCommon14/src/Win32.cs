using System.IO;
using System.Runtime.InteropServices;

namespace Scout.Common14
{
    public static class Win32
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool WaitNamedPipeW(string name, int timeout);

        /// <summary>
        /// Under Unix a named pipe is a socket file in the temporary folder.
        /// </summary>
        public static bool WaitNamedPipe(string name, int timeout)
        {
            if (Win32Helper.IsUnix)
            {
                return File.Exists(Path.Combine(Path.GetTempPath(), Path.GetFileName(name)));
            }
            return WaitNamedPipeW(name, timeout);
        }
    }
}
