/*
 * Creates and reads zip archives with SharpZipLib. The Compress overloads write flat archives at
 * compression level 3 from a directory's top-level files, a file list, one file or one string.
 * CompressDirectory recurses with FastZip. Uncompress extracts file entries under a destination
 * folder and skips any whose path resolves outside it. IsZip and IsPasswordProtected open an
 * archive to test it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Xml;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System.Management;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Xml.Schema;
using ICSharpCode.SharpZipLib.Core;
using Microsoft.Win32;

namespace Scout.Common14 {
	public static class ZipHelper {

		public static IEnumerable<FileInfo> Compress(DirectoryInfo directory, FileInfo dest) {
			// GetFiles is not recursive, so subfolders are left out; the same array is returned so
			// callers see what was archived.
			var files = directory.GetFiles();

			Compress(files, dest);

			return files;
		}

		public static void Compress(IEnumerable<FileInfo> files, FileInfo dest) {
			var outStream = new ZipOutputStream(dest.Create());

			outStream.SetLevel(3);

			foreach (var file in files) {
				// Entries are named by file name alone, so folder structure is lost and equal
				// names from different folders get the same entry name.
				var entry = new ZipEntry(file.Name) {
					DateTime = file.LastWriteTimeUtc,
					Size = file.Length
				};

				outStream.PutNextEntry(entry);

				var buffer = new Byte[4096];

				using (var fileStream = file.OpenRead()) {
					StreamUtils.Copy(fileStream, outStream, buffer);
				}

				outStream.CloseEntry();
			}

			// With ownership set, closing the zip stream also closes the destination file stream.
			outStream.IsStreamOwner = true;
			outStream.Close();
		}

		public static void CompressDirectory(DirectoryInfo directory, FileInfo dest) {
			var zip = new FastZip {
				CreateEmptyDirectories = true
			};

			// true makes FastZip recurse into subfolders.
			zip.CreateZip(dest.FullName, directory.FullName, true, "");
		}

		public static void Compress(FileInfo file, FileInfo dest) {
			Compress(new List<FileInfo>() { file }, dest);
		}

		public static void Compress(String fileName, String fileContent, FileInfo dest) {
			var outStream = new ZipOutputStream(dest.Create());

			outStream.SetLevel(3);

			outStream.PutNextEntry(new ZipEntry(fileName));

			var buffer = new Byte[4096];

			using (var stream = fileContent.CreateStream()) {
				StreamUtils.Copy(stream, outStream, buffer);
			}

			outStream.CloseEntry();
			outStream.IsStreamOwner = true;
			outStream.Close();

		}

		public static void Uncompress(FileInfo srce, DirectoryInfo dest) {
			ZipFile file = null;

			try {
				file = new ZipFile(File.OpenRead(srce.FullName));

				String destRoot = Path.GetFullPath(dest.FullName);
				// The trailing separator keeps the prefix check exact; without it, a root of
				// "C:\out" would also accept "C:\outside\a.txt".
				if (!destRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
					destRoot += Path.DirectorySeparatorChar;

				foreach (ZipEntry entry in file) {
					// Directory entries are skipped, and folders are made from each file's path
					// instead. File.Create overwrites files that already exist.
					if (entry.IsFile) {
						String entryFileName = entry.Name;
						Byte[] buffer = new Byte[4096];

						String fullZipToPath = Path.GetFullPath(Path.Combine(destRoot, entryFileName));
						// Example: under "C:\out\", the entry "..\a.txt" resolves to "C:\a.txt",
						// fails the check and is skipped without an error.
						if (!fullZipToPath.StartsWith(destRoot, StringComparison.OrdinalIgnoreCase))
							continue;

						Stream zipStream = file.GetInputStream(entry);

						String directoryName = Path.GetDirectoryName(fullZipToPath);
						if (directoryName.Length > 0)
							Directory.CreateDirectory(directoryName);

						using (zipStream)
						using (var fs = File.Create(fullZipToPath)) {
							StreamUtils.Copy(zipStream, fs, buffer);
						}
					}
				}
			} finally {
				if (file != null) {
					// Runs even when extraction throws, closing the archive and the file stream it
					// was opened on.
					file.IsStreamOwner = true;
					file.Close();
				}
			}
		}
		
		public static Boolean IsZip(FileInfo file) {
			try {
				using (var sample = new ZipFile(file.FullName)) {
					// Tests both headers and entry data; any exception, including a missing file,
					// gives false.
					return sample.TestArchive(true);
				}
			} catch {
				return false;

			}
		}

		/// <summary>
		/// Returns false for an archive whose headers fail the test; entry data is not tested, as
		/// that needs the password. Unlike IsZip, a file that cannot be opened throws here.
		/// </summary>
		public static Boolean IsPasswordProtected(FileInfo file) {
			using (var sample = new ZipFile(file.FullName)) {
				if (sample.TestArchive(false)) {
					// Returns true at the first entry marked encrypted; an archive with no such
					// entry returns false.
					foreach (ZipEntry entry in sample) {
						if (entry.IsCrypted)
							return true;
					}
				}
			}

			return false;
		}

	}

}
