/*
 * Compares selected keys of an in-memory IniData with the same keys in an INI file read by the
 * ini-parser library.
 */
using IniParser;
using IniParser.Model;
using System.Collections.Generic;

namespace Scout.Common14.MaitreD
{
    public static class IniDataExtensions
    {
        /// <summary>
        /// Returns true at the first entry whose section exists on only one side or whose key value
        /// differs; an entry whose section is absent on both sides counts as equal.
        /// </summary>
        public static bool IsDirtyAgainst(this IniData data, string path, List<Entry> entries)
        {
            IniData a = data;
            IniData b = new FileIniDataParser().ReadFile(path);
            foreach (var info in entries)
            {
                if (a.Sections[info.Section] == null && b.Sections[info.Section] != null)
                {
                    return true;
                }
                if (a.Sections[info.Section] != null && b.Sections[info.Section] == null)
                {
                    return true;
                }
                if (a.Sections[info.Section] == null && b.Sections[info.Section] == null)
                {
                    continue;
                }
                if (a.Sections[info.Section][info.Key] != b.Sections[info.Section][info.Key])
                {
                    return true;
                }
            }
            return false;
        }
    }
}
