/*
 * Adds the floor interface number and name to an adaptation outcome.
 */
namespace Scout.Worker14.Scouting.MaitreD {
    public class FloorInterfaceAdaptationResume : AdaptationResume {
        public int? Interface { get; set; }
        public string InterfaceName { get; set; }
    }
}
