/*
 * Carries adapter settings read from a JSON object plus the adapter version. FindPOSInfo reports
 * the POS name, version and current UTC time only when both Version and ServiceHost pass
 * IsRelevant, and returns null otherwise.
 */
using Newtonsoft.Json.Linq;
using Scout.Common14.Micros.Check.Artefact;
using System;
using System.Net.NetworkInformation;

namespace Scout.Common14.Micros
{
    public class Environment
    {
        public string Version { get; set; }
        public string ServiceHost { get; set; }
        public string ProxyMode { get; set; }
        public Guid? ProxyId { get; set; }
        public POSInfo FindPOSInfo()
        {
            if (Version.IsRelevant() && ServiceHost.IsRelevant())
            {
                return new POSInfo()
                {
                    Date = DateTime.UtcNow,
                    Name = Constants.Name,
                    Version = Version,
                };
            }
            return null;
        }

        /// <summary>
        /// The version argument is applied after deserializing, so it replaces any Version present
        /// in the settings.
        /// </summary>
        public static Environment Spawn(string version, JObject settings)
        {
            var env = settings.ToObject<Environment>();
            env.Version = version;
            return env;
        }
    }
}
