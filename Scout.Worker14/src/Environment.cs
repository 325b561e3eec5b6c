/*
 * Holds one environment object per supported POS family, plus the machine SID and the adaptation
 * outcomes for MaitreD and POSitouch. FindPOSInfo asks each family in a fixed order and returns
 * the first answer. It does not query any family unless ComputerSID has been assigned.
 */
using System.Security.Principal;
using Scout.Common14;
using Scout.Common14.BEST;
using Scout.Common14.MaitreD;
using Scout.Common14.Micros;
using Scout.Common14.POSitouch;
using Scout.Common14.Veloce;
using Scout.Worker14.Scouting.MaitreD;
using Scout.Worker14.Scouting.POSitouch;

namespace Scout.Worker14 {
    
    public class Environment {

        public SecurityIdentifier ComputerSID { get; set; }

        public global::Scout.Common14.MaitreD.Environment MaitreD { get; set; } = new global::Scout.Common14.MaitreD.Environment();
        public ArchiveAdaptationResume MaitreDArchiveAdaptation { get; set; }
        public FloorInterfaceAdaptationResume MaitreDFloorInterfaceAdaptation { get; set; }

        public global::Scout.Common14.Veloce.Environment Veloce { get; set; } = new global::Scout.Common14.Veloce.Environment();

        public global::Scout.Common14.POSitouch.Environment POSitouch { get; set; } = new global::Scout.Common14.POSitouch.Environment();
        public CheckAdaptationResume POSitouchCheckAdaptation { get; set; }

        public global::Scout.Common14.Micros.Environment Micros { get; set; } = new global::Scout.Common14.Micros.Environment();

        public global::Scout.Common14.BEST.Environment BEST { get; set; } = new global::Scout.Common14.BEST.Environment();

        /// <summary>
        /// Returns null when ComputerSID is null. Otherwise it asks MaitreD, Veloce, POSitouch,
        /// Micros and BEST in that order, and the first non-null result wins, so when two systems
        /// both report, the earlier one is chosen. If all five return null, the result is a POSInfo
        /// whose only set field is Date, the current UTC time.
        /// </summary>
        public POSInfo FindPOSInfo() {
            POSInfo result = null;
            if (this.ComputerSID == null)
                return result;
            result = MaitreD.FindPOSInfo();
            if (result == null) {
                result = Veloce.FindPOSInfo();
                if (result == null) {
                    result = POSitouch.FindPOSInfo();
                    if (result == null) {
                        result = Micros.FindPOSInfo();
                        if (result == null) {
                            result = BEST.FindPOSInfo();
                            if (result == null)
                                result = new POSInfo() {
                                    Date = System.DateTime.UtcNow
                                };
                        }
                    }
                }
            }
            return result;
        }

    }

}
