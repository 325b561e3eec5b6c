using System.IO;
using System.Runtime.InteropServices;

namespace Scout.Common14
{
    public static class Win32
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool WaitNamedPipeW(string name, int timeout);

        /// <summary>
        /// Under Unix the pipe \\.\pipe\name is the socket file CoreFxPipe_name in the temporary
        /// folder.
        /// </summary>
        public static bool WaitNamedPipe(string name, int timeout)
        {
            if (Win32Helper.IsUnix)
            {
                return File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + name.Substring(name.LastIndexOf('\\') + 1)));
            }
            return WaitNamedPipeW(name, timeout);
        }
    }
}
