using System.IO;
using Scout.Common14.Aws;
using Scout.Common14.Aws.Extensions;
using Scout.Common14.MaitreD;
using Scout.Common14.MaitreD.Archive.Artefact;
using Scout.Common14.MaitreD.Archive.Ticket;
using Scout.Common14.MaitreD.Backoffice;
using Scout.Common14.MaitreD.Backoffice.AwsOrphans;
using Scout.Common14.Pipe.Endpoint;
using Scout.Common14.Runtime.Stats;
using Scout.Common14.Worker;
using Scout.Common14.Worker.ECommerce;
using Scout.Common14.Worker.Ingeniweb;
using Scout.Common14.Worker.MaxiMagasin;
using Scout.Worker14.Analyzer;
using Scout.Worker14.Checker;
using Scout.Worker14.Checker.ECommerce;
using Scout.Worker14.Checker.Ingeniweb;
using Scout.Worker14.Checker.MaxiMagasin;
using Scout.Worker14.Helpers;
using Scout.Worker14.Jobs;
using Scout.Worker14.Logging;
using Scout.Worker14.ScoutContest.Data;
using Scout.Worker14.Stats;
using Scout.Worker14.Veloce;
using File = System.IO.File;
namespace Scout.Worker14.Scouting.Veloce
{
    /// <summary>
    /// Declares no members of its own, so everything it carries comes from AdaptationResume.
    /// </summary>
    public class VeloceAdaptationResume : AdaptationResume
    {
    }
}
