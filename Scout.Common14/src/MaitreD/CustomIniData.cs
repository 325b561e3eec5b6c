/*
 * Keeps an INI file as a list of single-section IniData parts, one per section header in file
 * order, so a section that appears twice stays as two parts instead of being merged. Load reads
 * the text and splits it with a hand-written line parser. Set, GetAll and GetUniq work across
 * every part that has the requested section name. ToString writes each part through the ini-parser
 * library and joins the results, and Save writes that text and reloads it. Set raises the dirty
 * flag when a value changes and Load clears it.
 */
using IniParser;
using IniParser.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Scout.Common14.MaitreD
{
    /// <summary>
    /// Names one value to compare: a section and a key within it.
    /// </summary>
    public class Entry
    {
        public string Section { get; set; }
        public string Key { get; set; }
    }
    /// <summary>
    /// IniData representation of an IniData object that takes care of the fact the DataMD config sometimes contains
    /// multiple times the same key under the same section.
    /// 
    /// This class can safely manipulate IniData objects from the INI Parser library.
    /// </summary>
    public class CustomIniData
    {
        /// <summary>
        /// True after Set has changed or added a value since the last Load; Save clears it through
        /// its reload.
        /// </summary>
        public bool dirty = false;
        /// <summary>
        /// Each element holds exactly one section, as built by Parse and Set.
        /// </summary>
        private List<IniData> parts { get; set; } = new List<IniData>();
        private string raw { get; set; }
        /// <summary>
        /// Writes the value into every part whose section matches, so each duplicate of a section
        /// receives it. If none matches, a new part with that section is added at the end. dirty is
        /// set only when a key is added or its value differs.
        /// </summary>
        public void Set(string sectionName, string key, string value)
        {
            bool found = false;
            foreach (var part in parts)
            {
                string sectionNameProxy = part.Sections.Last().SectionName;
                if (sectionNameProxy == sectionName)
                {
                    KeyDataCollection section = part.Sections[sectionNameProxy];
                    if (!section.ContainsKey(key) || section[key] != value)
                    {
                        section.SetKeyData(new KeyData(key) { Value = value });
                        dirty = true;
                    }
                    found = true;
                }
            }
            if (!found)
            {
                var newPart = new IniData();
                newPart.Sections.AddSection(sectionName);
                newPart.Sections[newPart.Sections.Single().SectionName].SetKeyData(new KeyData(key) { Value = value });
                parts.Add(newPart);
                dirty = true;
            }
        }
        public string GetUniq(string sectionName, string key)
        {
            // Collapses the per-part values with RelevantUniq.
            return this.GetAll(sectionName, key).RelevantUniq();
        }
        /// <summary>
        /// Returns one entry per matching part, in file order, with null where that part lacks the
        /// key. Example: if [A] appears twice and only the second has K=1, the result is [null,
        /// "1"]. With no matching section the list is empty.
        /// </summary>
        public List<string> GetAll(string sectionName, string key)
        {
            var values = new List<string> { };
            foreach (var part in parts)
            {
                string sectionNameProxy = part.Sections.Single().SectionName;
                if (sectionNameProxy == sectionName)
                {
                    KeyDataCollection section = part.Sections[sectionNameProxy];
                    if (section.ContainsKey(key))
                    {
                        values.Add(section[key]);
                    }
                    else
                    {
                        values.Add(null);
                    }
                }
            }
            return values;
        }
        /// <summary>
        /// A missing file and any parse error both come out as "Unable to read file." with the
        /// cause as inner exception; on failure parts and dirty keep their previous values.
        /// </summary>
        public void Load(string path)
        {
            var fileInfo = new FileInfo(path);
            try
            {
                if (!fileInfo.Exists)
                {
                    throw new Exception("Unexisting file.");
                }
                this.raw = System.IO.File.ReadAllText(path);
                this.parts = this.Parse(this.raw);
                dirty = false;
            }
            catch (Exception e)
            {
                throw new Exception("Unable to read file.", e);
            }
        }
        public void Save(string path)
        {
            // Reloading re-parses the written text, so parts match what is on disk and dirty is
            // cleared.
            System.IO.File.WriteAllText(path, this.ToString());
            this.Load(path);
        }
        public List<IniData> Parse(string @in)
        {
            var parts = new List<IniData> { };
            try
            {
                using (var sr = new StringReader(@in))
                {
                    string line = string.Empty;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        // A header needs at least one character between the brackets, so "[]" is
                        // ignored. Every header starts a new part, even when its name was seen
                        // before.
                        if (line.StartsWith("[") && line.EndsWith("]") && line.Length > 2)
                        {
                            string sectionName = line.Substring(1, line.Length - 2);
                            {
                                parts.Add(new IniData());
                                parts.Last().Sections.AddSection(sectionName);
                            }
                        }
                        else if (line.Contains("="))
                        {
                            // The key is the text before the first '=' and the value everything
                            // after it, both trimmed; "Path = a=b" gives key "Path" and value
                            // "a=b". A key line before any header makes parts.Last() throw, which
                            // is reported as "Unable to parse config.". Lines with neither a
                            // header nor '=' are skipped.
                            string key = line.Split(new char[] { '=' })[0].Trim();
                            string value = line.Split(new char[] { '=' }, 2)[1].Trim();
                            parts.Last().Sections[parts.Last().Sections.Single().SectionName].SetKeyData(new KeyData(key) { Value = value });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Unable to parse config.", e);
            }
            return parts;
        }
        public override string ToString()
        {
            var outs = new List<string> { };
            var parser = new FileIniDataParser();
            // Each part is written to the same temporary file and read back, so sections keep
            // their order and duplicates stay separate; the file is deleted at the end.
            var info = Scout.Common14.Win32Helper.GetTempFile();
            foreach (var part in this.parts)
            {
                parser.WriteFile(info.FullName, part);
                outs.Add(System.IO.File.ReadAllText(info.FullName));
            }
            if (info.Exists)
            {
                info.Delete();
            }
            return (string.Join(System.Environment.NewLine, outs.ToArray()));
        }
        /// <summary>
        /// Loads the file fresh and compares GetUniq for each entry, returning true at the first
        /// difference. An empty entry list gives false, and a missing file throws from Load.
        /// </summary>
        public bool IsDirtyAgainst(string path, List<Entry> entries)
        {
            var alpha = this;
            var beta = new CustomIniData();
            beta.Load(path);
            foreach (var info in entries)
            {
                if (alpha.GetUniq(info.Section, info.Key) != beta.GetUniq(info.Section, info.Key))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
