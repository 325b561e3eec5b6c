/*
 * Keeps a map from object hash to timestamp, saved as indented JSON in a file whose name comes
 * from Win32Helper.GetHashSha256 of the id. Callers Load it, change it with Add, Empty or
 * DeleteOlderThan, then Save it. Dirty records whether there are changes that Save has not yet
 * written.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System;
using Scout.Common14.Aws;
using Scout.Common14;

namespace Scout.Worker14.Scouting {
    public class HashRegistry {

        private string IdSha256;

        /// <summary>
        /// The path is rebuilt on every access: CommonApplicationData\RESTOCK\POSAdapter\registry,
        /// followed by the hashed id.
        /// </summary>
        private FileInfo File {
            get {
                return new FileInfo(Path.Combine(Win32Helper.PathOf(new string[] { System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "RESTOCK", "POSAdapter", "registry" }), IdSha256));
            }
        }

        public bool Dirty { get; private set; }
        private Dictionary<string, DateTime?> Dict = new Dictionary<string, DateTime?>();

        public HashRegistry(string id) {
            IdSha256 = Win32Helper.GetHashSha256(id);
        }

        public bool Exists {
            get {
                return File.Exists;
            }
        }

        public void Add(S3Info s3Info) {
            Add(s3Info.ObjectHash, s3Info.File.LastWriteTimeUtc);
        }

        public void Add(Amazon.S3.Model.S3Object s3Object) {
            Add(S3Info.ObjectHashOf(s3Object), s3Object.LastModified);
        }

        /// <summary>
        /// Dirty is set only for a new hash or a changed time. Adding the same hash again with the
        /// same time changes nothing.
        /// </summary>
        public void Add(string hash, DateTime? creationTime) {
            if (Dict.ContainsKey(hash)) {
                if (Dict[hash] != creationTime) {
                    Dict[hash] = creationTime;
                    Dirty = true;
                }
            } else {
                Dict.Add(hash, creationTime);
                Dirty = true;
            }
        }

        public void Empty() {
            Dict.Clear();
            Dirty = true;
        }

        /// <summary>
        /// Does nothing unless Dirty is set. It creates the registry directory first if it is
        /// missing.
        /// </summary>
        public void Save() {
            if (Dirty) {
                File.Directory.CreateIfNotExisting();
                string json = JsonConvert.SerializeObject(Dict, Formatting.Indented);
                System.IO.File.WriteAllText(File.FullName, json);
                Dirty = false;
            }
        }

        /// <summary>
        /// Replaces the whole map, so unsaved entries are lost. A missing file gives an empty map.
        /// </summary>
        public void Load() {
            if (File.Exists) {
                string json = System.IO.File.ReadAllText(File.FullName);
                Dict = JsonConvert.DeserializeObject<Dictionary<string, DateTime?>>(json);
            } else
                Dict = new Dictionary<string, DateTime?>();
        }

        /// <summary>
        /// An entry is removed when now minus its time is strictly greater than maxAge. With now at
        /// 10:00 and maxAge of 1h, an 8:30 entry goes and a 9:00 entry stays. Entries with a null
        /// time give a null difference, so they are never removed. Keys are gathered first because
        /// removing from a Dictionary during foreach throws.
        /// </summary>
        public void DeleteOlderThan(DateTime now, TimeSpan maxAge) {
            if (Dict == null)
                return;
            List<string> keysToDelete = new List<string>();
            foreach (var d in this.Dict)
                if (maxAge < (now - d.Value)) {
                    keysToDelete.Add(d.Key);
                }
            foreach (var d in keysToDelete)
                Dict.Remove(d);
        }

        public bool Contains(string hash) {
            return Dict.ContainsKey(hash);
        }

    }
}
