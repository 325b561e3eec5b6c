/*
 * Names used to recognise Veloce: its product name and back-office executable.
 */
using System.Diagnostics.Contracts;

namespace Scout.Common14.Veloce {
    public class Constants
    {

        public Constants()
        {
        }

        public static string Name = "Veloce";

        public static string BackOfficeExecutableName = "velsrv.exe";

    }

}
