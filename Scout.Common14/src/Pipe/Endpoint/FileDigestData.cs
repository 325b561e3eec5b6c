/*
 * Three mutable records for files in a pipe endpoint. One pairs a file with an object, key and
 * copy; one pairs a file with an object, key and a list of FileDigestException; one is a
 * directory-watcher entry with a file key, object key, sort key and a FileDigestResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Scout.Common14.Pipe.Endpoint
{
    public class FileDigestData
    {
        public FileInfo File { get; set; }
        public object Object { get; set; }
        public string Key { get; set; }
        public FileInfo Copy { get; set; }
    }

    public class BlackFileDigestData 
    {
        public FileInfo File { get; set; }
        public object Object { get; set; }
        public string Key { get; set; }
        public List<FileDigestException> Exceptions { get; set; }
    }

    public class Win32DirectoryWatcherFileEntry 
    {
        public FileInfo File { get; set; }
        public string FileKey { get; set; }
        /// <summary>
        /// Computed on every read as the lowercased full name, so it throws a
        /// NullReferenceException while File is null.
        /// </summary>
        public string Path { get { return File.FullName.ToLowerInvariant(); } }
        public object Object { get; set; }
        public string ObjectKey { get; set; }
        public object SortKey { get; set; }
        public FileDigestResult Result { get; set; }
    }
}
