/*
 * Collects extension helpers for strings, sequences, GUIDs, files, directories, dates and
 * resources. The string helpers normalise through Relevant, which maps null to empty and trims, so
 * RelevantUniq and AreSame compare values only after that step. The directory helpers ignore a
 * null directory and rethrow any IO failure wrapped in an Exception that names the full path. The
 * zip checks pass straight to ZipHelper, and no method keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using Scout;
using System.Management;

namespace Scout.Common14
{
  public static class Extensions
  {
    public static T PeekOrDefault<T>(this Stack<T> stack, T @default = null) where T : class
    {
      return stack == null || stack.Empty() ? @default ?? default(T) : stack.Peek();
    }

    /// <summary>
    /// Looks up the public field whose name is the value's text, as for a named enum member, and
    /// returns its Description attribute text or else that same text.
    /// </summary>
    public static string DescriptionAttr<T>(this T source)
    {
      var fi = source.GetType().GetField(source.ToString());

      var attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

      if (attributes != null && attributes.Length > 0) return attributes[0].Description;
      else return source.ToString();
    }

    public static IEnumerable<T> NotNull<T>(this IEnumerable<T> source)
    {
      // OfType drops null elements, because a null reference matches no type.
      return source.OfType<T>();
    }

    public static bool Empty<T>(this IEnumerable<T> source)
    {
      return !source.Any();
    }

    /// <summary>
    /// Example: {" a", "a "} both become "a", so the result is "a". {"a", null} gives {"a", ""}, so
    /// the result is null. An empty source also gives null.
    /// </summary>
    public static string RelevantUniq(this IEnumerable<string> source)
    {
      var distinct = source.Select(x => x.Relevant()).Distinct();
      if (distinct.Count() == 1) return distinct.First();
      return null;
    }

    public static bool AreSame(this IEnumerable<string> source)
    {
      // An empty source yields no distinct values, so the result is false.
      var distinct = source.Select(x => x.Relevant()).Distinct();
      return distinct.Count() == 1;
    }

    public static bool IsRelevant(this string str)
    {
      // Can be called on a null string, because the check below is also an extension method.
      return !str.IsNullOrWhiteSpace();
    }

    public static string Relevant(this string value)
    {
      if (value == null) return String.Empty;
      return value.Trim();
    }

    public static bool IsNullOrWhiteSpace(this string str)
    {
      // Trimming removes every whitespace character, so a length of zero means the string was all
      // whitespace.
      return String.IsNullOrEmpty(str) || str.Trim().Length == 0;
    }

    public static Stream CreateStream(this string s)
    {
      // The writer is left undisposed, since disposing it would close the stream. The caller owns
      // the returned stream.
      MemoryStream stream = new MemoryStream();
      StreamWriter writer = new StreamWriter(stream);
      writer.Write(s);
      writer.Flush();
      // Rewinding lets readers start at the first written byte.
      stream.Position = 0;
      return stream;
    }

    #region FileInfo

    public static bool IsZip(this FileInfo file)
    {
      return ZipHelper.IsZip(file);
    }

    public static bool IsPasswordProtected(this FileInfo file)
    {
      return ZipHelper.IsPasswordProtected(file);
    }

    #endregion FileInfo

    #region Guid

    public static string ToPartiallyMaskedString(this Guid id)
    {
      StringBuilder sb = new StringBuilder(id.ToString());
      // Lines up with the 36-character default Guid text. Hex digits under '●' are hidden, and
      // hyphens and the last 12 digits keep their values. Example: "…-abcdef012345" becomes
      // "●●●●●●●●-●●●●-●●●●-●●●●-abcdef012345".
      string mask = "●●●●●●●●-●●●●-●●●●-●●●●-000000000000";
      for (int i = 0; i < mask.Length; i++)
      {
        if (mask[i] == '●') sb[i] = mask[i];
      }
      return sb.ToString();
    }

    #endregion Guid

    #region DirectoryInfo

    public static void DeleteSafe(this DirectoryInfo directory)
    {
      if (directory != null)
      {
        try
        {
          if (directory != null && directory.Exists) directory.Delete(true);
        }
        catch (Exception ex)
        {
          throw new Exception("Unable to DeleteSafe directory " + directory.FullName, ex);
        }
      }
    }

    /// <summary>
    /// Exists is cached, so Refresh is needed before each test to see the disk. The loop spins with
    /// no delay until the directory is gone.
    /// </summary>
    public static void DeleteSafeSync(this DirectoryInfo directory)
    {
      if (directory != null)
      {
        try
        {
          if (directory != null && directory.Exists)
          {
            directory.Delete(true);
            //on attend que ca soit réellement supprimé
            while (directory.Exists)
              directory.Refresh();
          }
        }
        catch (Exception ex)
        {
          throw new Exception("Unable to DeleteSafe directory " + directory.FullName, ex);
        }
      }
    }

    /// <summary>
    /// Deletes recursively and then recreates, so a missing directory also ends up existing and
    /// empty.
    /// </summary>
    public static void EmptySafe(this DirectoryInfo directory)
    {
      if (directory != null)
      {
        try
        {
          if (directory != null)
          {
            if (directory.Exists) directory.Delete(true);
            directory.Create();
          }
        }
        catch (Exception ex)
        {
          throw new Exception("Unable to EmptySafe directory " + directory.FullName, ex);
        }
      }
    }

    public static void CreateIfNotExisting(this DirectoryInfo directory)
    {
      if (directory != null)
      {
        try
        {
          if (!directory.Exists) directory.Create();
        }
        catch (Exception ex)
        {
          throw new Exception("Unable to create directory " + directory.FullName, ex);
        }
      }
    }

    public static FileInfo CopyTo(this FileInfo file, DirectoryInfo directory)
    {
      // Overwrites any file with the same name in the target directory and returns the new copy.
      return file.CopyTo(Path.Combine(directory.FullName, file.Name), true);
    }

    #endregion DirectoryInfo

    #region FileInfo

    public static bool IsDirty(this FileInfo _file)
    {
      // A fresh FileInfo reads the current disk state, while the passed instance keeps whatever it
      // last loaded. The result is true when the file is gone or has been written since then.
      FileInfo reference = new FileInfo(_file.FullName);
      if (!reference.Exists || _file.LastWriteTimeUtc < reference.LastWriteTimeUtc)
      {
        return true;
      }
      return false;
    }

    #endregion FileInfo

    public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
    {
      // Example: five items with chunkSize 2 get keys 0,0,1,1,2, giving [[a,b],[c,d],[e]]. A
      // chunkSize of zero throws DivideByZeroException during ToList.
      return source.Select((x, i) => new { Index = i, Value = x }).GroupBy(x => x.Index / chunkSize).Select(x => x.Select(v => v.Value).ToList()).ToList();
    }

    public static DateTime StartOfMonth(this DateTime date)
    {
      // The result has the time of day dropped and an Unspecified Kind.
      return new DateTime(date.Year, date.Month, 1);
    }

    public static void Add<T>(this HashSet<T> set, IEnumerable<T> items)
    {
      // A null or empty sequence adds nothing, and items already in the set are ignored.
      if (items != null && items.Any())
        foreach (T item in items)
          set.Add(item);
    }

    /// <summary>
    /// Looks the key up in Localization's culture; null when there is no such key.
    /// </summary>
    public static string GetStringOrNull(this System.Resources.ResourceManager resourceManager, string key)
    {
      return resourceManager.GetString(key, Localization.Culture);
    }
  }
}
