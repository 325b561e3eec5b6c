/*
 * Holds a worker's settings in three sections on top of the base Config, and each section is
 * non-null from construction. New builds a fresh configuration at the same SpecialFolder, Path and
 * Name. It gets a new random scout Id stamped with the current UTC time, an empty context and
 * fixed AWS defaults. WorkerContextConfig lets other code react to its Id through IdChanged.
 * SqlConfig derives a server-and-port string, and that derived member is kept out of JSON.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;
using IniParser;
using System.Diagnostics.Contracts;

namespace Scout.Common14 {
    public class WorkerConfig : Config {

        public WorkerScoutConfig Scout { get; set; } = new WorkerScoutConfig();

        public WorkerContextConfig Context { get; set; } = new WorkerContextConfig();

        public WorkerAwsConfig Aws { get; set; } = new WorkerAwsConfig();

        public WorkerConfig(Environment.SpecialFolder specialFolder, String path) : base(specialFolder, path) {
        }

        public WorkerConfig(Environment.SpecialFolder specialFolder, String path, String name) : base(specialFolder, path, name) {
        }

        public WorkerConfig() { }

        /// <summary>
        /// Each call yields a different Id, so New does not carry over the current Scout identity.
        /// </summary>
        static WorkerScoutConfig WorkerScoutConfig_New() {

            return new WorkerScoutConfig() {

                Id = Guid.NewGuid(),

                Date = DateTime.UtcNow

            };

        }

        static WorkerContextConfig WorkerContextConfig_Empty() {

            return new WorkerContextConfig();
            
        }

        public static WorkerAwsConfig WorkerAwsConfig_Default()
        {
            return new WorkerAwsConfig()
            {
                AccessKey = "YOUR_AWS_ACCESS_KEY",

                SecretKey = "YOUR_AWS_SECRET_KEY",

                Region = "us-east-1",

                Bucket = "YOUR_S3_BUCKET"
            };
        }

        /// <summary>
        /// Returns a new object and leaves this one unchanged; only the location fields carry over,
        /// and the current Scout, Context and Aws values are dropped.
        /// </summary>
        public WorkerConfig New() {

            return new WorkerConfig() {

                SpecialFolder = SpecialFolder,

                Path = Path,

                Name = Name,

                Scout = WorkerScoutConfig_New(),

                Context = WorkerContextConfig_Empty(),
                
                Aws = WorkerAwsConfig_Default()

            };

        }

    }
    
	public class WorkerScoutConfig {
        public Guid? Id { get; set; }

        public DateTime? Date { get; set; }

        public String Courtesy { get; set; }
        public Boolean? deleteAfter { get; set; }
    }
    
	public class WorkerContextConfig {

        [JsonIgnore()]
        private Guid? _Id = null;

        public event Action<Guid?> IdChanged;

        public Guid? Id {
            get {
                return _Id;
            }

            set {

                // Lifted comparison: null to null counts as unchanged, while null to a value, or
                // one Guid to a different Guid, counts as changed.
                bool changed = _Id != value;

                if (changed)
                {

                    _Id = value;

                    // Fires after the field is updated and passes the new value; assigning the
                    // same value again raises nothing.
                    IdChanged?.Invoke(Id);

                }
            }

        }

    }

	public class SqlConfig {
        public String Server { get; set; }

        public Int32 Port { get; set; }

        public String User { get; set; }

        public String Pass { get; set; }

		/// <summary>
		/// Example: Server "db" and Port 1433 give "db,1433", the comma form SQL Server connection
		/// strings use for a port. The value is rebuilt on every read.
		/// </summary>
		[JsonIgnore()]
        public String ServerPortSpecified => String.Format("{0},{1}", Server, Port);

    }

	public class AwsConfig {

        public String AccessKey { get; set; }

        public String SecretKey { get; set; }

        public String Region { get; set; }

    }
    
	public class WorkerAwsConfig {

        public String AccessKey { get; set; }

        public String SecretKey { get; set; }

        public String Region { get; set; }

        public String Bucket { get; set; }

    }

}
