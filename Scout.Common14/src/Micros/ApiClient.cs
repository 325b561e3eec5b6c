/*
 * Polls a Simphony host through an IApiHelper, keeps a JSON workspace of check cursors on disk,
 * and uploads the detail of each closed check to S3. Tick drives the flow in a fixed order:
 * refresh open cursors, fetch new checks, fetch detail for closed cursors without a close time,
 * then extract detailed cursors. Each detail reply is written to a file in the outbound directory,
 * named by cursor Id, and is deleted once uploaded. The workspace file is rewritten after every
 * step, so an interruption loses at most the step in progress.
 */
using Newtonsoft.Json;
using Scout.Common14.Aws;
using Scout.Common14.Micros;
using Scout.Common14.Micros.Check.Artefact;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Amazon.S3.IO;
using System.Security.AccessControl;
using Newtonsoft.Json.Linq;

namespace Scout.Common14.Micros
{
    public class ApiClient
    {
        /// <summary>
        /// With these false, workspace and detail files are written as plain text, but
        /// LoadWorkspace still decrypts a workspace file that Crypter reports as encrypted, so both
        /// forms can be read.
        /// </summary>
        private static bool EncryptWorkspace = false;
        private static bool EncryptDetail = false;
        public IApiHelper ApiHelper { get; set; }
        /// <summary>
        /// Talks to the host directly; ProxyId stays null, so Extract tags uploads with
        /// awsContext.Id. The workspace is read once here, so later edits to the file are not seen.
        /// </summary>
        public ApiClient(string host)
        {
            ApiHelper = new ApiHelper(host);
            Workspace = LoadWorkspace();
        }

        /// <summary>
        /// Routes calls through a proxy helper, and the proxy id replaces awsContext.Id in
        /// Extract's upload info.
        /// </summary>
        public ApiClient(string host, Guid proxyId, AwsConfig awsConfig)
        {
            ApiHelper = new ApiProxyHelper(host, proxyId, awsConfig);
            Workspace = LoadWorkspace();
            ProxyId = proxyId;
        }
        private Guid? ProxyId { get; set; }
        private string Host { get; set; }
        public int Batch { get; set; }

        private Crypter Crypter = new Crypter("KEY_PLACEHOLDER_", "IV_PLACEHOLDER__");
        /// <summary>
        /// Resolves to CommonApplicationData\RESTOCK\POSAdapter\MICROS, rebuilt on every access;
        /// the workspace file and outbound directory sit inside it.
        /// </summary>
        private DirectoryInfo WorkspaceDirectory
        {
            get
            {
                return new DirectoryInfo(Win32Helper.PathOf(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                                    "RESTOCK",
                                    "POSAdapter",
                                    "MICROS"));
            }
        }
        private Workspace Workspace { get; set; }
        private FileInfo WorkspaceFile { get { return new FileInfo(Win32Helper.PathOf(WorkspaceDirectory.FullName, "workspace")); } }
        private DirectoryInfo DetailDirectory { get { return new DirectoryInfo(Win32Helper.PathOf(WorkspaceDirectory.FullName, "outbound")); } }
        /// <summary>
        /// The file name is the cursor Id, for example check 1234 with sequence 2 gives
        /// outbound\1234-2.
        /// </summary>
        private FileInfo DetailFile(string id) { return new FileInfo(System.IO.Path.Combine(DetailDirectory.FullName, id)); }
        /// <summary>
        /// Uploads a cursor's detail file with its check number, sequence and times as metadata,
        /// then deletes the local file. CheckCloseTime.Value throws for a cursor without detail, so
        /// only detailed cursors may be passed, as Tick ensures. If Upload throws, the file is kept
        /// and Tick never reaches the cursor's removal, so the next tick tries again.
        /// </summary>
        public void Extract(CheckCursor cursor, AwsContext awsContext, AwsWorkspace awsWorkspace)
        {
            var detailFile = DetailFile(cursor.Id);
            var W32Info = new Check.Artefact.W32Info(awsContext.AwsHelper.Bucket,
                ProxyId??awsContext.Id,
                awsWorkspace.Id,
                Guid.NewGuid(),
                ProxyId ?? awsContext.Id,
                detailFile,
                "no-hash-computed")
            {
                AdditionnalMetas = {
                                            { "CheckNumber"  , cursor.CheckNumber.ToString() } ,
                                            { "CheckSeq"     , cursor.CheckSeq.ToString() } ,
                                            { "CheckOpenTime", cursor.CheckOpenTime.ToString("o") } ,
                                            { "CheckCloseTime", cursor.CheckCloseTime.Value.ToString("o") }
                                        }
            };
            W32Info.Upload(awsContext.AwsHelper.S3Client);
            detailFile.Delete();
        }
        /// <summary>
        /// A missing file yields a fresh Workspace, whose LatestOpenCheckTime starts at the default
        /// look-back.
        /// </summary>
        protected Workspace LoadWorkspace()
        {
            var file = WorkspaceFile;
            if (file.Exists)
            {
                var data = File.ReadAllText(file.FullName);
                if (Crypter.IsEncrypted(data))
                {
                    data = Crypter.Decrypt(data);
                }

                return JsonConvert.DeserializeObject<Workspace>(data);
            }
            else
            {
                return new Workspace();
            }
        }

        protected void SaveWorkspace(Workspace cursor)
        {
            // The directory is created only when it is missing; WriteAllText fails if the
            // directory does not exist.
            if (!WorkspaceFile.Exists && !WorkspaceFile.Directory.Exists)
            {
                WorkspaceFile.Directory.Create();
            }

            string jsonData = JsonConvert.SerializeObject(cursor,
                Newtonsoft.Json.Formatting.Indented);

            if (EncryptWorkspace)
            {
                jsonData = Crypter.Encrypt(jsonData);
            }

            File.WriteAllText(WorkspaceFile.FullName, jsonData);
        }
        protected void SaveDetail(string id, string detail)
        {
            var file = DetailFile(id);
            if (!file.Exists && !file.Directory.Exists)
            {
                file.Directory.Create();
            }

            string fileData = detail;
            if (EncryptDetail)
            {
                fileData = Crypter.Encrypt(fileData);
            }

            File.WriteAllText(file.FullName, fileData);
        }
        /// <summary>
        /// Open cursors are refreshed before new checks are fetched, so cursors added in this tick
        /// are not queried again until the next one. The workspace is saved after each phase and
        /// each cursor so finished work survives a later failure.
        /// </summary>
        public void Tick(AwsContext awsContext, AwsWorkspace awsWorkspace)
        {
            ApiHelper.RefreshOpenedCursors(Workspace);
            SaveWorkspace(Workspace);

            ApiHelper.FetchNewChecks(Workspace);
            SaveWorkspace(Workspace);

            // Only CheckCloseTime changes inside this loop, not the dictionary, so enumerating
            // Values directly is allowed. Setting the close time is what makes the cursor Detailed
            // for the next loop.
            foreach (var cursor in Workspace.Cursors.Values.Where(x => x.Closed == true && x.Undetailed))
            {
                var detailStr = ApiHelper.GetCheckDetail(cursor.CheckNumber, cursor.CheckSeq);
                var detailObj = CheckCursor.LoadObj(detailStr);
                SaveDetail(cursor.Id, detailStr);
                cursor.CheckCloseTime = detailObj.Summary.CheckCloseTime;
                SaveWorkspace(Workspace);
            }

            // ToList takes a snapshot because the loop removes entries from Cursors; ordering by
            // close time uploads the oldest closed check first.
            foreach (var cursorId in Workspace.Cursors.Values.Where(x => x.Closed == true && x.Detailed)
                .OrderBy(x => x.CheckCloseTime)
                .Select(x => x.Id).ToList())
            {
                Extract(Workspace.Cursors[cursorId], awsContext, awsWorkspace);
                Workspace.Cursors.Remove(cursorId);
                SaveWorkspace(Workspace);
            }
        }
    }
}
