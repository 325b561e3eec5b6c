/*
 * Reports Veloce POS details from a captured back-office process. FindPOSInfo returns a POSInfo
 * stamped with the current UTC time and the process's product version. It does so only when
 * BackOfficeProcessInfo is set and its product name equals "Veloce", ignoring case; otherwise it
 * returns null.
 */
using System;

namespace Scout.Common14.Veloce
{
    public class ProcessExecutionInfo : Scout.Common14.ProcessExecutionInfo {

        public ProcessExecutionInfo(System.Diagnostics.Process process) : base(process) {
        }

    }

    public class Environment {

        public ProcessExecutionInfo BackOfficeProcessInfo { get; set; }

        public POSInfo FindPOSInfo() {
            
            if (BackOfficeProcessInfo != null && String.Equals(BackOfficeProcessInfo.Version.ProductName, Constants.Name, StringComparison.InvariantCultureIgnoreCase)) {
                
                return new POSInfo() {
                    Date = DateTime.UtcNow,

                    Name = Constants.Name,

                    Version = BackOfficeProcessInfo.Version.ProductVersion
                };

            }

            return null;
        }

    }


}
