/*
 * Pairs one check summary with its detail, held as a string and as a CheckDetail_Check object.
 */
using Scout.Common14.Micros.Api;

namespace Scout.Common14.Micros
{
    public class CheckSeed
    {
        public SimphonyPosApi_CheckSummaryEx Check { get; set; }

        public string Detail { get; set; }
        public CheckDetail_Check DetailObj { get; set; }

    }
}
