/*
 * Finds the running Veloce back-office process by executable name and wraps it in the Veloce
 * ProcessExecutionInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scout.Common14.Veloce {
    public static class Helper {

        static IEnumerable<ProcessExecutionInfo> GetProcessExecutionInfoOf(IEnumerable<String> executableNames) {
            // Select is deferred, so wrappers are created only as the result is enumerated.
            return Win32Helper.
                AllProcessesWithExecutableName(executableNames).
                Select(x => new ProcessExecutionInfo(x));
        }

        public static ProcessExecutionInfo FindBackOfficeProcessInfo() {
            
            try {
                
                var process = Win32Helper.FirstProcessWithExecutableName(Constants.BackOfficeExecutableName);

                if (process != null) {

                    return new ProcessExecutionInfo(process);

                }

            } catch (Exception) {}

            return null;
        }

    }

}
