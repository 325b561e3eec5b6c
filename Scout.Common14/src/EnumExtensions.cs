/*
 * Reads per-member enum metadata by reflection: the member named by the value's ToString must
 * carry a NameAttribute or SuffixAttribute, whose text is returned.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Scout.Common14
{
    public static class EnumExtensions
    {
        public static string GetDisplayName(this Enum enumValue)
        {
            // A member without NameAttribute, or a value naming no single member such as a
            // combined flag, makes First throw.
            return (enumValue.GetType().GetMember(enumValue.ToString()).First().GetCustomAttributes(typeof(NameAttribute), true).First() as NameAttribute).Name;
        }

        public static string GetSuffix(this Enum enumValue)
        {
            return (enumValue.GetType().GetMember(enumValue.ToString()).First().GetCustomAttributes(typeof(SuffixAttribute), true).First() as SuffixAttribute).Suffix;
        }
    }
}
