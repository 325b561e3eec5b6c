/*
 * Defines an AdaptationResume subtype for Micros that adds no members, so it carries only what its
 * base class declares.
 */
using Scout.Common14.MaitreD;
using Scout.Common14.MaitreD.Archive.Adpt;
using Scout.Common14.MaitreD.Archive.Stag;
using Scout.Common14.MaitreD.Helpers;
using Scout.Common14.MaitreD.Mediums.IO;
using Scout.Worker14.Analyzer;
using Scout.Worker14.Checker.Micros;

namespace Scout.Worker14.Scouting.Micros
{
    public class MicrosApiAdaptationResume : AdaptationResume
    {
    }
}
