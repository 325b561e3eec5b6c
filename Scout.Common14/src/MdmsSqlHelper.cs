/*
 * Asks Win32Helper to kill processes with the executable name mdmssql.exe.
 */
namespace Scout.Common14
{
    public static class MdmsSqlHelper
    {
        public static void KillAll()
        {
            var ExecutableName = "mdmssql.exe";

            Win32Helper.KillAllProcessesByExecutableName(ExecutableName, false);
        }
    }
}
