/*
 * Persists a settings object as JSON in a per-application file, encrypting it on save and
 * accepting either encrypted or plain text on load. The file location is rebuilt on every access
 * from SpecialFolder, Path and Name, each falling back to a default when null, so changing them
 * before Load or Save redirects the file. Load first migrates a legacy-named file into place, then
 * reads it, decrypts it if needed and populates the current instance in place. Save creates the
 * directory and writes the encrypted JSON. Every member Config declares is either JsonIgnore or
 * non-public, so the JSON holds only the public properties of the runtime type.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace Scout.Common14
{
    public class Config
    {
        /// <summary>
        /// Used by Load and Save whenever Salt is null, as it is after the two- and three-argument
        /// constructors; DefaultPassPhrase plays the same role for Passphrase.
        /// </summary>
        public const string DefaultSalt = "SALT_PLACEHOLDER";
        public const string DefaultPassPhrase = "PASS_PLACEHOLDER";

        /// <summary>
        /// A null value means FileDirectory uses DefaultSpecialFolder.
        /// </summary>
        [JsonIgnore]
        protected Environment.SpecialFolder? SpecialFolder { get; set; }

        [JsonIgnore]
        protected string Path { get; set; }

        [JsonIgnore]
        protected string Name { get; set; }

        [JsonIgnore]
        private string Salt { get; set; }

        [JsonIgnore]
        private string Passphrase { get; set; }

        /// <summary>
        /// Rebuilt on each access, so a later change to Path, Name or SpecialFolder takes effect at
        /// once. Name falls back to DefaultName, e.g. a null Name in a process named Scout.exe
        /// gives &lt;directory&gt;\Scout.cfg.
        /// </summary>
        [JsonIgnore]
        private FileInfo File
        {
            get
            {
                return new FileInfo(global::System.IO.Path.Combine(FileDirectory.FullName, Name ?? DefaultName));
            }
        }

        /// <summary>
        /// Maps the current file name to its legacy form by dropping a trailing 14 or 9 before
        /// .cfg, e.g. Scout14.cfg becomes Scout.cfg. Any other name yields null, which Load treats
        /// as nothing to migrate.
        /// </summary>
        private FileInfo LegacyFile
        {
            get
            {
                var fullName = File.FullName;

                if (fullName.EndsWith("14.cfg"))
                {
                    fullName = fullName.Substring(0, fullName.Length - "14.cfg".Length) + ".cfg";
                }
                else if (fullName.EndsWith("9.cfg"))
                {
                    fullName = fullName.Substring(0, fullName.Length - "9.cfg".Length) + ".cfg";
                }
                else
                {
                    return null;
                }

                return new FileInfo(fullName);
            }
        }

        /// <summary>
        /// With Desktop, which is also the default, the base is the executing assembly's directory
        /// rather than the desktop folder; any other folder resolves through
        /// Environment.GetFolderPath. Path is combined under that base, and because DefaultPath is
        /// empty, a null Path leaves the base itself.
        /// </summary>
        [JsonIgnore]
        public DirectoryInfo FileDirectory
        {
            get
            {
                DirectoryInfo baseDirectory = null; ;

                switch (SpecialFolder ?? DefaultSpecialFolder)
                {
                    case Environment.SpecialFolder.Desktop:
                        if (true)
                        {
                            var assemblyFile = new FileInfo(Assembly.GetExecutingAssembly().Location);
                            baseDirectory = assemblyFile.Directory;
                            break;
                        }
                    default:
                        baseDirectory = new DirectoryInfo(Environment.GetFolderPath(SpecialFolder ?? DefaultSpecialFolder));
                        break;
                }

                return new DirectoryInfo(global::System.IO.Path.Combine(baseDirectory.FullName, Path ?? DefaultPath));
            }
        }

        private static string DefaultPath
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A process named Scout.vshost.exe is first rewritten to Scout.exe and then stripped of
        /// its extension, giving Scout.cfg; a plain Scout.exe gives the same result.
        /// </summary>
        private static string DefaultName
        {
            get
            {
                var friendlyName = AppDomain.CurrentDomain.FriendlyName;

                if (friendlyName.EndsWith(".vshost.exe"))
                {
                    friendlyName = friendlyName.Substring(0, friendlyName.Length - ".vshost.exe".Length) + ".exe";
                }

                var fileName = global::System.IO.Path.GetFileNameWithoutExtension(friendlyName);

                return fileName + ".cfg";
            }
        }

        private static Environment.SpecialFolder DefaultSpecialFolder
        {
            get
            {
                return Environment.SpecialFolder.Desktop;
            }
        }

        /// <summary>
        /// Only this constructor assigns the default salt and passphrase explicitly; the others
        /// rely on the null fallbacks in Load and Save.
        /// </summary>
        public Config()
        {
            Salt = DefaultSalt;
            Passphrase = DefaultPassPhrase;
        }

        public Config(Environment.SpecialFolder specialFolder, string path)
        {
            SpecialFolder = specialFolder;

            Path = path;
        }

        public Config(Environment.SpecialFolder specialFolder, string path, string name)
        {
            SpecialFolder = specialFolder;

            Path = path;

            Name = name;
        }

        public Config(Environment.SpecialFolder specialFolder, string path, string name, string salt, string passphrase)
        {
            SpecialFolder = specialFolder;

            Path = path;

            Name = name;

            Salt = salt;

            Passphrase = passphrase;
        }

        /// <summary>
        /// Sets the location and then loads from it. Name is left unchanged, so a name set earlier
        /// still applies.
        /// </summary>
        public void Load(Environment.SpecialFolder specialFolder, string path)
        {
            SpecialFolder = specialFolder;

            Path = path;

            Load();
        }

        public void Load(Environment.SpecialFolder specialFolder, string path, string name)
        {
            SpecialFolder = specialFolder;

            Path = path;

            Name = name;

            Load();
        }

        public void LoadFromArgs(string[] args)
        {
        }

        public void LoadFromEnvironmentVariables(string prefix)
        {
        }

        public void Load()
        {
            // Any failure in migration, reading, decryption or parsing is caught and discarded, so
            // Load returns normally even when nothing was loaded.
            try
            {
                // Migration runs only when the current file is absent, so an existing current file
                // is never replaced. The copy comes before the delete, so the legacy file survives
                // if the copy fails.
                if (!File.Exists && LegacyFile != null && LegacyFile.Exists)
                {
                    LegacyFile.CopyTo(File.FullName, overwrite: true);
                    LegacyFile.Delete();
                }

                if (File.Exists)
                {
                    var settings = System.IO.File.ReadAllText(File.FullName);

                    // Plain JSON is still accepted here, because decryption runs only when
                    // IsEncrypted says so; Save always writes the encrypted form.
                    var crypter = new Crypter(Salt ?? DefaultSalt, Passphrase ?? DefaultPassPhrase);

                    if (crypter.IsEncrypted(settings))
                    {
                        settings = crypter.Decrypt(settings);
                    }

                    // PopulateObject fills properties on this existing instance instead of
                    // creating a new one, so values absent from the file keep what they had.
                    JsonConvert.PopulateObject(settings, this);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Save()
        {
            try
            {
                // Creating the directory first lets the first save succeed into a folder that does
                // not exist yet.
                var directory = File.Directory;

                if (!directory.Exists)
                {
                    directory.Create();
                }

                var settings = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);

                var crypter = new Crypter(Salt ?? DefaultSalt, Passphrase ?? DefaultPassPhrase);

                settings = crypter.Encrypt(settings);

                System.IO.File.WriteAllText(File.FullName, settings);
            }
            catch (Exception ex)
            {
                // Any failure, including from directory creation or encryption, is rethrown
                // wrapped, with the target path in its message.
                throw new Exception("Unable to save file."+File.FullName + ex.Message, ex);
            }
        }
    }
}
