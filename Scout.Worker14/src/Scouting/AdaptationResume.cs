/*
 * Outcome of an adaptation attempt. Scout.CanStart reads its nullable Adapted flag.
 */
using System;

namespace Scout.Worker14.Scouting {
    public class AdaptationResume {
        public Exception Exception { get; set; }
        public bool? Adapted { get; set; }
        public string Message { get; set; }
    }
}
