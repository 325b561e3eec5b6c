/*
 * Settings for one scout. Scout's constructor copies Directory, Pattern, UseCopy and DeleteAfter
 * into its directory watcher configuration.
 */
using System;
using System.IO;

namespace Scout.Worker14.Scouting {
    public class ScoutConfig {
        public Guid? Id { get; set; }
        public DateTime? Date { get; set; }
        public string Courtesy { get; set; }
        public DirectoryInfo Directory { get; set; }
        public string Pattern { get; set; }
        public bool? UseCopy { get; set; }
        public bool? DeleteAfter { get; set; }
    }
}
