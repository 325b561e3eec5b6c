/*
 * Drives a build-and-release pipeline on Windows: it runs external tools such as devenv.com and
 * IExpress, rewrites version strings in source and setup project files with regular expressions,
 * copies bin output into a versioned pack folder, zips it, and moves the archive to and from an S3
 * bucket. The names line up across the steps. Pack ends its folder path in "version-Config" and
 * Archive adds ".zip", which gives exactly Bin14PackageArchiveName, the S3 key that UploadBin14
 * and DownloadBin14 use. Configuration strings come from each eConfiguration member's
 * NameAttribute through GetDisplayName, so every member used here needs one. All methods are
 * static and share no state, and process runs block until the tool exits.
 */
using Amazon.S3.IO;
using Microsoft.Win32;
using Scout.Common14.Aws;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Scout.Common14
{
    /// <summary>
    /// Carries a per-member suffix for enum values, read back by GetSuffix.
    /// </summary>
    public class SuffixAttribute : Attribute
    {
        public string Suffix { get; set; }

        public SuffixAttribute(string suffix)
        {
            Suffix = suffix;
        }
    }

    /// <summary>
    /// Carries a per-member display name for enum values, read back by GetDisplayName.
    /// </summary>
    public class NameAttribute : Attribute
    {
        public string Name { get; set; }

        public NameAttribute(string name)
        {
            Name = name;
        }
    }

    public static class BuilderHelper
    {
        /// <summary>
        /// Builds one project of a solution by running devenv.com with "solution /build Config
        /// /project path", where Config is the configuration's display name. A null working
        /// directory leaves the child process in the caller's current directory.
        /// </summary>
        public static void BuildProject(FileInfo solution, FileInfo project, FileInfo devEnvCom, eConfiguration configuration)
        {
            Run(
                null,
                devEnvCom,
                new List<string>
                {
                    solution.FullName,
                    "/build",
                    configuration.GetDisplayName(),
                    "/project",
                    project.FullName
                });

        }

        /// <summary>
        /// Stamps the same four-part version into both the AssemblyVersion and AssemblyFileVersion
        /// attributes of each file, so each file is read and written twice, once per attribute.
        /// </summary>
        public static void VersionateAssemblies(IEnumerable<FileInfo> assemblies, string version)
        {
            foreach (FileInfo assembly in assemblies)
            {
                ReplaceSingleMatchSingleGroup(assembly, "\\[assembly: AssemblyVersion\\(\"(\\d+.\\d+.\\d+.\\d+)\"\\)", version);
                ReplaceSingleMatchSingleGroup(assembly, "\\[assembly: AssemblyFileVersion\\(\"(\\d+.\\d+.\\d+.\\d+)\"\\)", version);
            }
        }

        /// <summary>
        /// Reads the whole file, rewrites it through the string overload and writes it back, even
        /// when no match changed anything.
        /// </summary>
        public static void ReplaceSingleMatchSingleGroup(FileInfo file, string pattern, string replacement)
        {
            string content = File.ReadAllText(file.FullName);
            content = ReplaceSingleMatchSingleGroup(content, pattern, replacement);
            File.WriteAllText(file.FullName, content);
        }

        public static string ReplaceSingleMatchSingleGroup(string txt, string pattern, string replacement)
        {
            Regex regex = new Regex(pattern);
            Match match = regex.Match(txt);
            if (match.Captures.Count == 1 && match.Groups.Count == 2)
            {
                string target = match.Groups[0].Value;
                string replace = match.Groups[0].Value.Replace(match.Groups[1].Value, replacement);
                txt = txt.Replace(target, replace);
            }

            return txt;
        }

        /// <summary>
        /// Applies the same rewrite to each match. Matches are found once in the original text and
        /// then replaced in the running result, so a match whose text an identical earlier match
        /// already rewrote finds nothing left to replace.
        /// </summary>
        public static string ReplaceAllMatchesSingleGroup(string txt, string pattern, string replacement)
        {
            Regex regex = new Regex(pattern);
            MatchCollection matches = regex.Matches(txt);
            foreach (Match match in matches)
            {
                if (match.Captures.Count == 1 && match.Groups.Count == 2)
                {
                    string target = match.Groups[0].Value;
                    string replace = match.Groups[0].Value.Replace(match.Groups[1].Value, replacement);
                    txt = txt.Replace(target, replace);
                }
            }

            return txt;

        }

        /// <summary>
        /// Wraps an argument in double quotes when it contains a space, tab or quote, escaping
        /// inner quotes with a backslash; for example, C:\My Build\a.sln becomes "C:\My
        /// Build\a.sln". Null or empty arguments pass through and add only an extra separator to
        /// the joined command line.
        /// </summary>
        static string QuoteArgument(string arg)
        {
            if (string.IsNullOrEmpty(arg) || arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return arg;
            }

            return "\"" + arg.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Starts the executable with the quoted arguments joined by single spaces, blocks until it
        /// exits, and disposes the process after the wait.
        /// </summary>
        public static void Run(FileInfo exe, IEnumerable<string> args)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(exe.FullName, string.Join(" ", args.Select(x => QuoteArgument(x)).ToArray()));
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Works like the two-argument Run but sets the working directory when one is given; both
        /// callers in this class pass null.
        /// </summary>
        public static void Run(DirectoryInfo workingDirectory, FileInfo exe, IEnumerable<string> args)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(exe.FullName, string.Join(" ", args.Select(x => QuoteArgument(x)).ToArray()));
                if (workingDirectory != null)
                {
                    startInfo.WorkingDirectory = workingDirectory.FullName;
                }

                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Creates the pack folder destination\version-Config and fills one subfolder per project
        /// from that project's bin\Config output. The subfolder name is the project file name up to
        /// its first dot, so Alpha.Worker.csproj gives "Alpha". Projects sharing that first segment
        /// therefore land in the same subfolder, and the later copy replaces the earlier one.
        /// Returns the pack folder for Archive to zip.
        /// </summary>
        public static DirectoryInfo Pack(DirectoryInfo destination, string version, eConfiguration configuration, IEnumerable<FileInfo> projects)
        {
            DirectoryInfo pack = new DirectoryInfo(Win32Helper.PathOf(destination.FullName, version + "-" + configuration.GetDisplayName()));
            foreach (FileInfo project in projects)
            {
                string projectName = project.Name.Split('.').First();
                Pack(new DirectoryInfo(Win32Helper.PathOf(project.Directory.FullName, "bin", configuration.GetDisplayName())), new DirectoryInfo(string.Format(@"{0}\{1}", pack, projectName)));
            }

            return pack;
        }

        /// <summary>
        /// Mirrors srce into dest. Because dest is removed beforehand, CopyTo without overwrite
        /// cannot collide. Folders are created only for files, so an empty source produces no dest
        /// at all and empty subfolders are not reproduced.
        /// </summary>
        static void Pack(DirectoryInfo srce, DirectoryInfo dest)
        {
            if (!srce.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + srce.FullName);
            }

            if (dest.Exists)
            {
                // Being carefull! Being safe means deleting before use, because copying into an existing
                // directory can lead to inconsistencies.
                dest.Delete(true);
            }

            foreach (FileInfo file in srce.GetFiles("*.*", SearchOption.AllDirectories))
            {
                // The relative part skips srce's path plus one separator, so
                // C:\p\bin\Release\x\a.dll under C:\p\bin\Release becomes x\a.dll.
                FileInfo destFile = new FileInfo(Path.Combine(dest.FullName, file.FullName.Substring(srce.FullName.Length + 1))); //< Gets the targeted destination path.. we need it to check if the directories exists.
                if (!destFile.Directory.Exists)
                {
                    destFile.Directory.Create(); //< if the directory doesnt exist, create it
                }

                file.CopyTo(destFile.FullName, false);
            }
        }

        public static FileInfo Archive(DirectoryInfo pack)
        {
            FileInfo archive = new FileInfo(pack.FullName + ".zip");
            ZipHelper.CompressDirectory(pack, archive);
            return archive;
        }

        /// <summary>
        /// Extracts beside the archive into a folder named by removing ".zip" from its full path,
        /// reversing Archive's naming.
        /// </summary>
        public static DirectoryInfo Unarchive(FileInfo archive)
        {
            DirectoryInfo destination = new DirectoryInfo(archive.FullName.Replace(".zip", string.Empty));
            return Unarchive(archive, destination);
        }

        public static DirectoryInfo Unarchive(FileInfo archive, DirectoryInfo destination)
        {
            ZipHelper.Uncompress(archive, destination);
            return destination;
        }

        public static string Bin14PackageName(string version, eConfiguration configuration)
        {
            return version + "-" + configuration.GetDisplayName();
        }

        public static string Bin14PackageArchiveName(string version, eConfiguration configuration)
        {
            return Bin14PackageName(version, configuration) + ".zip";
        }

        /// <summary>
        /// Uploads the local archive under the key version-Config.zip in the bucket, overwriting
        /// any object with that key.
        /// </summary>
        public static S3FileInfo UploadBin14(string version, eConfiguration configuration, AwsConfig awsConfig, string packagesBucket, FileInfo packageArchive)
        {
            string archiveName = Bin14PackageArchiveName(version, configuration);
            S3FileInfo info = new S3FileInfo(new Aws.AwsS3Client(awsConfig), packagesBucket, archiveName);
            info.CopyFromLocal(packageArchive.FullName, true);
            return info;
        }

        /// <summary>
        /// Fetches version-Config.zip from the bucket into packagesDirectory under the object's
        /// name, overwriting any local file with that name.
        /// </summary>
        public static FileInfo DownloadBin14(string version, eConfiguration configuration, AwsConfig awsConfig, string packagesBucket, DirectoryInfo packagesDirectory)
        {
            string archiveName = Bin14PackageArchiveName(version, configuration);
            S3FileInfo info = new S3FileInfo(new Aws.AwsS3Client(awsConfig), packagesBucket, archiveName);
            FileInfo packageArchive = new FileInfo(Path.Combine(packagesDirectory.FullName, info.Name));
            info.CopyToLocal(packageArchive.FullName, true);
            return packageArchive;
        }

        /// <summary>
        /// Performs the same download, but takes the object key directly.
        /// </summary>
        public static FileInfo DownloadBin14(string packageArchiveName, AwsConfig awsConfig, string packagesBucket, DirectoryInfo packagesDirectory)
        {
            S3FileInfo info = new S3FileInfo(new Aws.AwsS3Client(awsConfig), packagesBucket, packageArchiveName);
            FileInfo packageArchive = new FileInfo(Path.Combine(packagesDirectory.FullName, info.Name));
            info.CopyToLocal(packageArchive.FullName, true);
            return packageArchive;
        }

        /// <summary>
        /// Picks the bucket object with the newest last-write time, so "latest" means most recently
        /// uploaded, not highest version. An empty listing makes First throw.
        /// </summary>
        public static S3FileInfo GetLatestBin14Info_S3(AwsConfig awsConfig, string packagesBucket)
        {
            return new Aws.AwsS3Client(awsConfig).List(packagesBucket, null)
                .OrderByDescending(x => x.LastWriteTimeUtc)
                .First();
        }

        public static FileInfo GetLatestBin14Info_FS(string packagesDirectory)
        {
            DirectoryInfo pd = new DirectoryInfo(packagesDirectory);
            return pd.GetFiles().ToList()
                .OrderByDescending(x => new Version(x.Name.Split('-')[0]))
                .First();
        }

        /// <summary>
        /// Makes the same choice as GetLatestBin14Info_S3, then downloads that object into
        /// packagesDirectory under its own name.
        /// </summary>
        public static FileInfo DownloadLatestBin14(AwsConfig awsConfig, string packagesBucket, DirectoryInfo packagesDirectory)
        {
            S3FileInfo info = new Aws.AwsS3Client(awsConfig).List(packagesBucket, null)
                .OrderByDescending(x => x.LastWriteTimeUtc)
                .First();

            FileInfo packageArchive = new FileInfo(Path.Combine(packagesDirectory.FullName, info.Name));
            info.CopyToLocal(packageArchive.FullName, true);
            return packageArchive;
        }

        /// <summary>
        /// Replaces destination with a full copy of source, then removes any top-level subfolder
        /// named after an eConfiguration member. Enum.GetNames yields identifier names, not
        /// NameAttribute display names, so only folders spelled like the identifiers are removed.
        /// </summary>
        public static void CopyProjectDirectory(DirectoryInfo source, DirectoryInfo destination)
        {
            // Clearing an existing destination first means files absent from source do not survive
            // the overwriting copy.
            if (destination.Exists)
            {
                destination.Delete(true);
                destination.Create();
            }

            Copy(source, destination);

            foreach (string name in Enum.GetNames(typeof(eConfiguration)))
            {
                DirectoryInfo d = new DirectoryInfo(Path.Combine(destination.FullName, name));
                if (d.Exists)
                {
                    d.Delete(true);
                }
            }
        }

        /// <summary>
        /// Copies files and folders recursively, creating destination as needed and overwriting
        /// existing files; files that exist only in destination are kept.
        /// </summary>
        public static void Copy(DirectoryInfo source, DirectoryInfo destination)
        {
            Directory.CreateDirectory(destination.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(destination.FullName, fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir = destination.CreateSubdirectory(diSourceSubDir.Name);
                Copy(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Creates the target's parent folder if it is missing, then copies with overwrite.
        /// </summary>
        public static void Copy(FileInfo source, FileInfo destination)
        {
            if (!destination.Directory.Exists)
            {
                destination.Directory.Create();
            }

            source.CopyTo(destination.FullName, true);
        }

        public static void Copy(FileInfo source, DirectoryInfo destination)
        {
            Copy(source, new FileInfo(Path.Combine(destination.FullName, source.Name)));
        }

        /// <summary>
        /// Deletes every file in the tree except those matching exceptionPattern anywhere below
        /// directory, compared by full path, then lets Empty prune folders left without files. With
        /// "*.config", only .config files remain; if none exist, the directory itself is removed.
        /// </summary>
        public static void EmptyBut(DirectoryInfo directory, string exceptionPattern)
        {
            FileInfo[] exceptions = directory.GetFiles(exceptionPattern, SearchOption.AllDirectories);
            foreach (FileInfo fileInfo in directory.GetFiles("*", SearchOption.AllDirectories))
            {
                if (!exceptions.Any(x => x.FullName == fileInfo.FullName))
                {
                    fileInfo.Delete();
                }
            }

            Empty(directory);
        }

        /// <summary>
        /// Prunes in post-order: children are visited first, and a folder is deleted only when its
        /// whole subtree holds no files. The recursive delete therefore removes only empty folders,
        /// possibly including directory itself.
        /// </summary>
        public static void Empty(DirectoryInfo directory)
        {
            foreach (DirectoryInfo subdir in directory.GetDirectories("*"))
            {
                Empty(subdir);
            }

            if (directory.GetFiles("*.*", SearchOption.AllDirectories).Length == 0)
            {
                directory.Delete(true);
            }
        }

        /// <summary>
        /// Rewrites a setup project file for one release: the product name, a three-part product
        /// version, a product code derived from the full version, and the target platform as the
        /// enum's integer value. It also points every Url under url/ at url/versionName/ and every
        /// ComponentsUrl at url/prerequisites/. A single-match edit leaves the text unchanged where
        /// its key is absent. Returns "productCode/version".
        /// </summary>
        public static string ConfigureProject(FileInfo project, string displayName, string version, string versionName, eConfiguration configuration, eTarget target, string url)
        {
            string productCode = ProductCodeFromVersionString(version);
            string content = File.ReadAllText(project.FullName);
            content = ReplaceSingleMatchSingleGroup(content, "\"ProductName\" = \"8:(.+)\"", displayName);
            content = ReplaceSingleMatchSingleGroup(content, "\"ProductVersion\" = \"8:(.+)\"", string.Join(".", version.Split('.').Take(3).ToArray()));
            // Only the GUID inside the braces is captured, so the braces stay and the new code
            // fills them.
            content = ReplaceSingleMatchSingleGroup(content, "\"ProductCode\" = \"8:{([0-9A-Fa-f]{8}(?:-[0-9A-Fa-f]{4}){3}-[0-9A-Fa-f]{12})}\"", productCode);
            content = ReplaceSingleMatchSingleGroup(content, "\"TargetPlatform\" = \"3:(.+)\"", ((int)target).ToString());
            // url enters the pattern as regular-expression text, followed by a required slash and
            // at least one more character.
            content = ReplaceAllMatchesSingleGroup(content, "\"Url\" = \"8:(" + url + "/.+)\"", url + "/" + versionName + "/");
            content = ReplaceAllMatchesSingleGroup(content, "\"ComponentsUrl\" = \"8:(" + url + "/.+)\"", url + "/prerequisites/");
            File.WriteAllText(project.FullName, content);
            return productCode + "/" + version;
        }

        /// <summary>
        /// Derives a deterministic GUID. MD5 of the input bytes in the system default encoding
        /// gives exactly 16 bytes, which the Guid constructor takes directly, and the result is
        /// uppercased in hyphenated form without braces. The same version string always yields the
        /// same product code.
        /// </summary>
        public static string ProductCodeFromVersionString(string input)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(input));
                Guid g = new Guid(hash);
                return g.ToString().ToUpper();
            }
        }

        /// <summary>
        /// Writes package.sed for IExpress into directory, packaging the one .msi and the one .exe
        /// found there and launching that .exe after extraction; the output goes to
        /// directory\targetName. Single throws when either count is not exactly one, and that count
        /// includes any earlier .exe output left in directory.
        /// </summary>
        public static FileInfo CreateSED(DirectoryInfo directory, string friendlyName, string targetName)
        {
            FileInfo msi = directory.GetFiles("*.msi").Single();
            FileInfo setup = directory.GetFiles("*.exe").Single();
            FileInfo sed = new FileInfo(Path.Combine(directory.FullName, "package.sed"));
            List<string> lines = new List<string>();
            lines.Add("[Version]");
            lines.Add("Class=IEXPRESS");
            lines.Add("SEDVersion=3");
            lines.Add("[Options]");
            lines.Add("PackagePurpose=InstallApp");
            lines.Add("ShowInstallProgramWindow=0");
            lines.Add("HideExtractAnimation=0");
            lines.Add("UseLongFileName=1");
            lines.Add("InsideCompressed=0");
            lines.Add("CAB_FixedSize=0");
            lines.Add("CAB_ResvCodeSigning=0");
            lines.Add("RebootMode=I");
            lines.Add("InstallPrompt=%InstallPrompt%");
            lines.Add("DisplayLicense=%DisplayLicense%");
            lines.Add("FinishMessage=%FinishMessage%");
            lines.Add("TargetName=%TargetName%");
            lines.Add("FriendlyName=%FriendlyName%");
            lines.Add("AppLaunched=%AppLaunched%");
            lines.Add("PostInstallCmd=%PostInstallCmd%");
            lines.Add("AdminQuietInstCmd=%AdminQuietInstCmd%");
            lines.Add("UserQuietInstCmd=%UserQuietInstCmd%");
            lines.Add("SourceFiles=SourceFiles");
            lines.Add("[Strings]");
            lines.Add("InstallPrompt=");
            lines.Add("DisplayLicense=");
            lines.Add("FinishMessage=");
            lines.Add("TargetName=" + Path.Combine(directory.FullName, targetName));
            lines.Add("FriendlyName=" + friendlyName);
            lines.Add("AppLaunched=" + setup.Name);
            lines.Add("PostInstallCmd=<None>");
            lines.Add("AdminQuietInstCmd=");
            lines.Add("UserQuietInstCmd=");
            lines.Add("FILE0=" + msi.Name);
            lines.Add("FILE1=" + setup.Name);
            lines.Add("[SourceFiles]");
            // The files listed under [SourceFiles0] are taken from this folder.
            lines.Add("SourceFiles0=" + directory.FullName + "\\");
            lines.Add("[SourceFiles0]");
            lines.Add("%FILE0%=");
            lines.Add("%FILE1%=");
            File.WriteAllText(sed.FullName, string.Join(Environment.NewLine, lines.ToArray()));
            return sed;
        }

        /// <summary>
        /// Runs IExpress with /N on the SED file and waits for it to exit.
        /// </summary>
        public static void BuildSED(FileInfo sed, FileInfo iexpress)
        {
            Run(
                null,
                iexpress,
                new List<string>
                {
                    "/N",
                    sed.FullName
                });
        }
    }
}
