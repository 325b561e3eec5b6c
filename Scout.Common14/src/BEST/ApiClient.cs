/*
 * Drives the day-by-day export of invoice rows from daily Access database files to S3. Each Tick
 * picks the day to work on and asks ApiHelper for invoices past the saved cursor. For each invoice
 * it writes the rows to a local detail file, uploads that file as an invoice artefact, deletes it,
 * then advances and saves the Workspace. The Workspace is kept as JSON in a fixed folder under the
 * common application data directory and is reloaded by the constructor, so a restarted process
 * resumes from the last saved day and record cursor.
 */
using Newtonsoft.Json;
using Scout.Common14;
using Scout.Common14.Aws;
using Scout.Common14.BEST.Invoice.Artefact;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Scout.Common14.BEST
{
    public class ApiClient
    {
        /// <summary>
        /// Both flags are off, so workspace and detail files are written as plain JSON;
        /// LoadWorkspace still accepts encrypted text.
        /// </summary>
        private static bool EncryptWorkspace = false;
        private static bool EncryptDetail = false;

        public ApiHelper ApiHelper { get; set; }

        public ApiClient(DirectoryInfo zDirectory)
        {
            ApiHelper = new ApiHelper(zDirectory);
            // Crypter is a field initializer, which runs before this constructor body, so
            // LoadWorkspace can already decrypt.
            Workspace = LoadWorkspace();
        }

        Crypter Crypter = new Crypter("YOUR_CRYPTER_KEY", "YOUR_SECOND_KEY_");

        private string Host { get; set; }
        public int Batch { get; set; }
        private DirectoryInfo WorkspaceDirectory
        {
            get
            {
                return new DirectoryInfo(Win32Helper.PathOf(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "RESTOCK", "POSAdapter", "BEST"));
            }
        }
        private Workspace Workspace { get; set; }
        private FileInfo WorkspaceFile
        {
            get
            {
                return new FileInfo(Win32Helper.PathOf(WorkspaceDirectory.FullName, "workspace"));
            }
        }
        private DirectoryInfo DetailDirectory
        {
            get
            {
                return new DirectoryInfo(Win32Helper.PathOf(WorkspaceDirectory.FullName, "outbound"));
            }
        }
        /// <summary>
        /// Each invoice gets its own file, named by its cursor Id, in the outbound folder.
        /// </summary>
        private FileInfo DetailFile(string id)
        {
            return new FileInfo(Path.Combine(DetailDirectory.FullName, id));
        }

        public void Extract(
            InvoiceCursor cursor,
            Common14.Aws.AwsContext awsContext,
            AwsWorkspace awsWorkspace)
        {
            var file = DetailFile(cursor.Id);

            // The context id also fills the group id slot, each upload gets a fresh object id, and
            // the hash is a fixed marker instead of a computed one.
            var artefactInfo = new Common14.BEST.Invoice.Artefact.W32Info(
                awsContext.AwsHelper.Bucket,
                awsContext.Id,
                awsWorkspace.Id,
                Guid.NewGuid(),
                awsContext.Id,
                file,
                "no-hash-computed")
                {
                    AdditionnalMetas =
                    {
                        { "NoFacture", cursor.NoFacture.ToString() },
                        { "MaxDate", cursor.MaxDate.ToString("o") },
                        { "MaxId", cursor.Id.ToString() },
                        { "DataVersion", cursor.DataVersion.ToString() },
                    }
                };

            // The local file is deleted only after Upload returns. If Upload throws, the file
            // stays and Tick does not advance the cursor.
            artefactInfo.Upload(awsContext.AwsHelper.S3Client);

            file.Delete();
        }


        protected Workspace LoadWorkspace()
        {
            var file = WorkspaceFile;

            if (file.Exists)
            {
                using (StreamReader sr = new StreamReader(file.FullName))
                {
                    var txt = sr.ReadToEnd();
                    // Decryption runs only when the text is recognised as encrypted, so plain and
                    // encrypted files both load.
                    if (Crypter.IsEncrypted(txt))
                    {
                        txt = Crypter.Decrypt(txt);
                    }
                    return JsonConvert.DeserializeObject<Workspace>(txt);
                }
            }

            // A fresh Workspace has no Day, and its LatestDayDone is set by DefaultLatestDayDone.
            return new Workspace();
        }
        protected void SaveWorkspace(Workspace workspace)
        {
            if (!WorkspaceFile.Exists && !WorkspaceFile.Directory.Exists)
            {
                WorkspaceFile.Directory.Create();
            }

            var txt = JsonConvert.SerializeObject(workspace, Formatting.Indented);

            if (EncryptWorkspace)
            {
                txt = Crypter.Encrypt(txt);
            }

            File.WriteAllText(WorkspaceFile.FullName, txt);
        }

        protected void SaveDetail(string id, List<Newtonsoft.Json.Linq.JObject> detail)
        {
            var file = DetailFile(id);

            if (!file.Exists && !file.Directory.Exists)
            {
                file.Directory.Create();
            }

            var txt = JsonConvert.SerializeObject(detail, Formatting.Indented);

            if (EncryptDetail)
            {
                txt = Crypter.Encrypt(txt);
            }

            File.WriteAllText(file.FullName, txt);
        }

        /// <summary>
        /// Returns a wait hint for the caller: 1 after moving on to a next day, 5 when reading
        /// invoices failed, and 60 otherwise. It never returns null.
        /// </summary>
        public int? Tick(Common14.Aws.AwsContext awsContext, AwsWorkspace awsWorkspace)
        {
            if (Workspace.Day == null)
            {
                // GetNextDay only returns days strictly after its argument, so the finished day is
                // not redone.
                var day = ApiHelper.GetNextDay(Workspace.LatestDayDone);

                if (day != null)
                {
                    Workspace.Day = day;
                    // Clears the record cursor and mode left over from the previous day before the
                    // new day is saved.
                    Workspace.ResetCursor();
                    SaveWorkspace(Workspace);

                    Console.WriteLine("Day = " + Workspace.Day.Value.ToString("o"));
                }
            }

            if (Workspace.Day != null)
            {
                List<InvoiceCursor> invoices;

                // The mode is detected once per day from the tables present. It is persisted only
                // by a later SaveWorkspace, so a restart before that detects it again.
                if (Workspace.CursorMode == null)
                {
                    try
                    {
                        Workspace.CursorMode = ApiHelper.GetCursorMode(Workspace.Day.Value);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        if (e.InnerException != null)
                        {
                            Console.WriteLine(e.InnerException.Message);
                        }
                        // The day is kept, and detection is tried again on a later tick.
                        return 60;
                    }
                }

                try
                {
                    // RecordId is the last processed ID: a table ID in recordId mode, or seconds
                    // since 1970 in date mode.
                    invoices = ApiHelper.GetInvoices(Workspace.CursorMode.Value, Workspace.Day.Value, Workspace.RecordId);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    var err = e;
                    while (err.InnerException != null)
                    {
                        Console.WriteLine(err.InnerException.Message);
                        err = err.InnerException;
                    }
                    return 5;
                }

                Console.WriteLine(string.Format("{0} invoices found.", invoices.Count));

                // Invoices are handled in ascending MaxRecordId order, and the cursor is saved
                // after each upload. A failure part way leaves the cursor at the last uploaded
                // invoice, and the remaining invoices are fetched again on the next tick.
                foreach (var invoice in invoices.OrderBy(x => x.MaxRecordId))
                {
                    SaveDetail(invoice.Id, invoice.Records);
                    Extract(invoice, awsContext, awsWorkspace);

                    Workspace.RecordId = invoice.MaxRecordId;
                    SaveWorkspace(Workspace);
                }

                // The current day is left only once a later day file exists; until then, each tick
                // polls it again for rows past the cursor.
                var nextDay = ApiHelper.GetNextDay(Workspace.Day.Value);

                if (nextDay != null)
                {
                    Workspace.LatestDayDone = Workspace.Day.Value;
                    Workspace.Day = nextDay;
                    Workspace.ResetCursor();
                    SaveWorkspace(Workspace);

                    Console.WriteLine("Day = " + Workspace.Day.Value.ToString("o"));

                    return 1;
                }
            }

            return 60;
        }
    }
}
