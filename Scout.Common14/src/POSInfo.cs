using System;
using Newtonsoft.Json;
using Scout.Common14.MaitreD;
using Scout.Common14.Veloce;
using Scout.Common14.POSitouch;
using Scout.Common14.Micros;

namespace Scout.Common14
{
    /// <summary>
    /// Information about the POS software installed on this system.
    /// This class is thread-safe.
    /// </summary>
    public class POSInfo
    {
        /// <summary>
        /// (do not use; implementation storage)
        /// </summary>
        [JsonIgnore]
        private System.Guid? _Id;

        /// <summary>
        /// An event that's fired when this object changes.
        /// </summary>
        public event Action<POSInfo> Changed;

        /// <summary>
        /// Unique ID of the POS software.
        /// </summary>
        public System.Guid? Id
        {
            get
            {
                lock (_IdLock)
                {
                    return _Id;
                }
            }
            set
            {
                bool changed = false;

                lock (_IdLock)
                {
                    // Nullable comparison: null to null is no change, while null to a Guid or back
                    // is a change and raises both events.
                    if (value != _Id)
                    {
                        _Id = value;
                        changed = true;
                    }
                }

                // Events are raised after the lock is released, so a handler runs without holding
                // it. Changed always fires before the property-specific event.
                if (changed)
                {
                    if (Changed != null) { Changed(this); }
                    // The argument is the field as read now, not value, so a write from another
                    // thread in between can show up here.
                    if (IdChanged != null) { IdChanged(_Id); }
                }
            }
        }

        /// <summary>
        /// An event that's fired when Id changes.
        /// </summary>
        public event Action<System.Guid?> IdChanged;

        /// <summary>
        /// (do not use; implementation storage)
        /// </summary>
        [JsonIgnore]
        private DateTime? _Date;

        /// <summary>
        /// Date/time of the POS software version.
        /// </summary>
        public DateTime? Date
        {
            get
            {
                lock (_DateLock)
                {
                    return _Date;
                }
            }
            set
            {
                bool changed = false;

                lock (_DateLock)
                {
                    if (value != _Date)
                    {
                        _Date = value;
                        changed = true;
                    }
                }

                if (changed)
                {
                    if (Changed != null) { Changed(this); }
                    if (DateChanged != null) { DateChanged(_Date); }
                }
            }
        }

        /// <summary>
        /// An event that's fired when Date changes.
        /// </summary>
        public event Action<DateTime?> DateChanged;

        /// <summary>
        /// (do not use; implementation storage)
        /// </summary>
        [JsonIgnore]
        private string _Name;

        /// <summary>
        /// Name of the POS software.
        /// NULL if not available.
        /// </summary>
        public string Name
        {
            get
            {
                lock (_NameLock)
                {
                    return _Name;
                }
            }
            set
            {
                bool changed = false;

                lock (_NameLock)
                {
                    // String != compares contents with an ordinal comparison, so assigning an
                    // equal string raises no events, but case differences do.
                    if (value != _Name)
                    {
                        _Name = value;
                        changed = true;
                    }
                }

                if (changed)
                {
                    if (Changed != null) { Changed(this); }
                    // Unlike the other setters, this passes the locked getter's result rather than
                    // the field.
                    if (NameChanged != null) { NameChanged(Name); }
                }
            }
        }

        /// <summary>
        /// An event that's fired when Name changes.
        /// </summary>
        public event Action<string> NameChanged;

        /// <summary>
        /// (do not use; implementation storage)
        /// </summary>
        [JsonIgnore]
        public string _Version { get; set; }

        /// <summary>
        /// Version of the POS software.
        /// NULL if not available.
        /// </summary>
        public string Version
        {
            get
            {
                lock (_VersionLock)
                {
                    return _Version;
                }
            }
            set
            {
                bool changed = false;

                lock (_VersionLock)
                {
                    if (value != _Version)
                    {
                        _Version = value;
                        changed = true;
                    }
                }

                if (changed)
                {
                    if (Changed != null) { Changed(this); }
                    if (VersionChanged != null) { VersionChanged(_Version); }
                }
            }
        }

        /// <summary>
        /// An event that's fired when Version changes.
        /// </summary>
        public event Action<string> VersionChanged;

        /// <summary>
        /// TRUE when we think we're going to like this version of the POS software.
        /// </summary>
        [JsonIgnore]
        public bool IsCompatible
        {
            get
            {
                // Version is read once so the null check and StartsWith see the same value even if
                // another thread changes it in between.
                string version = Version;
                // Only MaitreD depends on the version: it needs a non-null version with the
                // supported prefix, compared ignoring case. A null version here gives false.
                if (Name == MaitreD.Constants.Name && version != null && version.StartsWith(MaitreD.Constants.SupportedVersionPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                if (Name == Veloce.Constants.Name)
                {
                    // Scout has a POS connection for Veloce, no matter the known version
                    return true;
                }
                if(Name == POSitouch.Constants.Name)
                {
                    // Scout has a POS connection for POSitouch, no matter the known version
                    return true;
                }
                // Like Veloce and POSitouch, Micros and BEST match on name alone, whatever the
                // version.
                if(Name == Micros.Constants.Name)
                {
                    return true;
                }
                if(Name == BEST.Constants.Name)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// TRUE if this class has a name.
        /// </summary>
        [JsonIgnore]
        public bool IsKnown
        {
            get
            {
                // An empty name counts as unknown, the same as null.
                return !String.IsNullOrEmpty(Name);
            }
        }

        [JsonIgnore]
        public bool IsUnknown
        {
            get
            {
                return !IsKnown;
            }
        }

        /// <summary>
        /// These locks are static, so every POSInfo instance shares one lock per property; they
        /// guard only single reads and writes, not a group of properties together.
        /// </summary>
        private static System.Object _IdLock = new Object();
        private static System.Object _DateLock = new Object();
        private static System.Object _NameLock = new Object();
        private static System.Object _VersionLock = new Object();
    }
}
