/*
 * Data shapes for directives: a POS section holding an info directive and free-form JSON settings.
 */
using Newtonsoft.Json.Linq;
using Scout.Common14;

namespace Scout.Worker14 {

    public class POSDirectives {

        public POSInfoDirective Info { get; set; }
        public JObject Settings;

    }

    public class AwsDirectives {

        public POSDirectives POS { get; set; }

    }

}
