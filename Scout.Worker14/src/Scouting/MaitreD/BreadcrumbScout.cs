/*
 * Adapts the floor-interface setup and then uploads recent breadcrumb files from the watched
 * folder as artefacts, with failures recorded as tickets. Adapt reads the table-management
 * Interface value and, depending on it, points the back-office floor-interface path at the
 * friendly directory, switches table management to the value this class writes, or keeps the
 * existing folder as a courtesy copy. It also sets the DirectoryWatcher flags. The resulting
 * resume is stored on both the environment and the scout, and Sync uploads only when that resume
 * says Adapted. Filter keeps files written in the last two days whose hash is in neither Artefacts
 * nor Tickets.
 */
using mF = Amazon.S3.Model.Tag;
using sc = Scout.Common14;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Scout.Common14;
using Scout.Common14.Aws;
using Scout.Common14.MaitreD;
using W32 = Scout.Common14;
using W_Pipe = Scout.Common14.Pipe;
using w_Artefact_FIBreadcrumb = Scout.Common14.MaitreD.FIBreadcrumb.Artefact;
using w_Ticket_FIBreadcrumb = Scout.Common14.MaitreD.FIBreadcrumb.Ticket;

namespace Scout.Worker14.Scouting.MaitreD
{
    public class BreadcrumbScout : Scout<w_Artefact_FIBreadcrumb.S3Info, w_Ticket_FIBreadcrumb.S3Info, FloorInterfaceAdaptationResume>
    {
        public BreadcrumbScout(ScoutConfig config, Action saveScoutConfig, AwsContext awsContext, AwsWorkspace awsWorkspace) : base(config, saveScoutConfig, awsContext, awsWorkspace, "Scout.Worker14.Scouting.MaitreD.BreadcrumbScout")
        {
        }

        public override void Adapt(Environment environment, Scout.Worker14.Jobs.JobContext context, W32.Aws.AwsHelper awsHelper)
        {
            // Every outcome, including an exception, leaves AdaptationResume set, so Sync can
            // decide from it whether to upload.
            try
            {
                #region Pre requisite
                // A null environment only gets the resume on this scout.
                if (environment == null || !environment.MaitreD.BackOfficeConfigFile.Exists || environment.MaitreD.BackOfficeConfigData == null || !environment.MaitreD.TableManagementConfigFile.Exists || environment.MaitreD.TableManagementConfigData == null)
                {
                    this.AdaptationResume = new FloorInterfaceAdaptationResume { Adapted = false, Message = "FloorInterface_EnvironmentNotConsistent" };
                    if (environment != null)
                        environment.MaitreDFloorInterfaceAdaptation = this.AdaptationResume;
                    return;
                }

                // If the FriendlyFloor directory does not exists, create it.
                if (!Common14.MaitreD.Environment.FriendlyFloorInterfaceDirectory.Exists)
                    Common14.MaitreD.Environment.FriendlyFloorInterfaceDirectory.Create();
                #endregion

                // Chooses by the Interface value. null, "" and "0" set everything up from scratch;
                // "1" is the value SetTableManagementAsXMLGeneric writes, so a later Adapt on
                // reloaded data lands there. Any other value, for example "2", is reported as
                // unsupported with Adapted false.
                string currentInterface = environment.MaitreD.TableManagementConfigData.GetUniq("General", "Interface");
                switch (currentInterface)
                {
                    default:
                        environment.MaitreDFloorInterfaceAdaptation = new FloorInterfaceAdaptationResume { Adapted = false, Message = "FloorInterface_UnsupportedInterface" };
                        this.AdaptationResume = environment.MaitreDFloorInterfaceAdaptation;
                        break;
                    case null:
                    case "":
                    case "0":
                        // We set up the FriendlyFloor.
                        SetOrKeepFriendlyFloorInterface(environment.MaitreD);
                        // WE the set TM as Xml generic - Can't be Null or '0'.
                        SetTableManagementAsXMLGeneric(environment.MaitreD);

                        environment.MaitreDFloorInterfaceAdaptation = new FloorInterfaceAdaptationResume { Adapted = true, Message = "FloorInterface_JustConfigurated" };
                        this.AdaptationResume = environment.MaitreDFloorInterfaceAdaptation;
                        break;
                    case "1":
                        // With neither a floor-interface directory nor a candidate, there is no
                        // folder to keep a copy for, so the stored courtesy is cleared and the
                        // back office is pointed at the friendly directory.
                        if (environment.MaitreD.FloorInterfaceDirectory == null && environment.MaitreD.FloorInterfaceDirectoryCandidate == null)
                        {
                            SetCourtesy(null);
                            SetOrKeepFriendlyFloorInterface(environment.MaitreD);
                            
                            DirectoryWatcher.UseCopy = true;
                            DirectoryWatcher.DeleteAfter = true;

                            environment.MaitreDFloorInterfaceAdaptation = new FloorInterfaceAdaptationResume { Adapted = true, Message = "FloorInterface_JustConfigurated" };
                            this.AdaptationResume = environment.MaitreDFloorInterfaceAdaptation;
                            break;
                        }

                        // Already on the friendly directory, so nothing is rewritten; only the
                        // courtesy folder from config is reapplied, or null when it fails
                        // IsRelevant.
                        if (environment.MaitreD.FloorInterfaceDirectory != null && environment.MaitreD.FloorInterfaceDirectory.FullName == Common14.MaitreD.Environment.FriendlyFloorInterfaceDirectory.FullName)
                        {
                            DirectoryWatcher.Courtesy = Config.Courtesy.IsRelevant() ? new DirectoryInfo(Config.Courtesy) : null;
                            DirectoryWatcher.UseCopy = true;
                            DirectoryWatcher.DeleteAfter = true;

                            environment.MaitreDFloorInterfaceAdaptation = new FloorInterfaceAdaptationResume { Adapted = true, Message = "FloorInterface_AlreadyConfigurated" };
                            this.AdaptationResume = environment.MaitreDFloorInterfaceAdaptation;
                            break;
                        }

                        // Courtesy mode.

                        string courtesyCandidate = environment.MaitreD.FloorInterfaceDirectory?.FullName ?? environment.MaitreD.FloorInterfaceDirectoryCandidate?.FullName;

                        // The courtesy path is saved to config first. The watcher flags are set
                        // after SetOrKeepFriendlyFloorInterface because that call can set UseCopy
                        // to false, and the lines below set it back to true.
                        SetCourtesy(courtesyCandidate);
                        SetOrKeepFriendlyFloorInterface(environment.MaitreD);

                        DirectoryWatcher.Courtesy = new DirectoryInfo(Config.Courtesy);
                        DirectoryWatcher.UseCopy = true;
                        DirectoryWatcher.DeleteAfter = true;

                        // We say we have adapted.
                        environment.MaitreDFloorInterfaceAdaptation = new FloorInterfaceAdaptationResume { Adapted = true, Message = "FloorInterface_CourtesyMode" };
                        this.AdaptationResume = environment.MaitreDFloorInterfaceAdaptation;
                        break;
                }
            }
            catch (Exception)
            {
                // backoffice or tmtypeofgd.ini missing, we don't care.
                environment.MaitreDFloorInterfaceAdaptation = new FloorInterfaceAdaptationResume { Adapted = false, Message = "FloorInterface_Exception" };
                this.AdaptationResume = environment.MaitreDFloorInterfaceAdaptation;
            }
        }

        /// <summary>
        /// Throws if the environment or its back-office file is missing, and wraps any other
        /// failure. Adapt's catch turns both cases into a FloorInterface_Exception resume.
        /// </summary>
        private void SetOrKeepFriendlyFloorInterface(Common14.MaitreD.Environment environment)
        {
            #region Pre requisite
            if (environment == null || environment.BackOfficeConfigFile == null)
            {
                throw new Exception("Environment not complete enought to SetOrKeepFriendlyFloorInterface.");
            }
            #endregion

            try
            {
                // When FloorInterfaceDirectory already has the friendly full name, nothing is read
                // or written and the watcher keeps its settings.
                if (environment.FloorInterfaceDirectory == null || environment.FloorInterfaceDirectory.FullName != Common14.MaitreD.Environment.FriendlyFloorInterfaceDirectory.FullName)
                {
                    // backoffice config data can be null, Helper.ReadConfigFile deal with it.
                    CustomIniData backOfficeConfigData = Common14.MaitreD.Helper.ReadConfigFile(environment.BackOfficeConfigFile);

                    // Reads the PathBoFloorInterface key in the Path section; a null or empty
                    // value gives a null directory.
                    string backOfficeFloorInterfaceAsString = backOfficeConfigData.GetUniq("Path", "PathBoFloorInterface");
                    var backOfficeFloorInterfaceAsDirectory = !string.IsNullOrEmpty(backOfficeFloorInterfaceAsString) ? new DirectoryInfo(backOfficeFloorInterfaceAsString) : null;
                    if (backOfficeFloorInterfaceAsDirectory == null || backOfficeFloorInterfaceAsDirectory != Common14.MaitreD.Environment.FriendlyFloorInterfaceDirectory)
                    {
                        // We Set it.
                        backOfficeConfigData.Set("Path", "PathBoFloorInterface", Common14.MaitreD.Environment.FriendlyFloorInterfaceDirectory.FullName);
                        // We Save it.
                        backOfficeConfigData.Save(environment.BackOfficeConfigFile.FullName);

                        // We validate new backoffice config data.
                        environment.BackOfficeConfigData = backOfficeConfigData;
                        // A separate DirectoryInfo is built from the full name, so the environment
                        // and the watcher do not hold the shared static instance.
                        environment.FloorInterfaceDirectory = new DirectoryInfo(Common14.MaitreD.Environment.FriendlyFloorInterfaceDirectory.FullName);
                        DirectoryWatcher.Directory = environment.FloorInterfaceDirectory;
                        DirectoryWatcher.UseCopy = false;
                        DirectoryWatcher.DeleteAfter = true;
                    }
                }
            }
            catch (Exception x)
            {
                // backoffice config data are incorrect maybe.
                throw new Exception("Unable to SetFriendlyFloorInterface", x);
            }
        }

        /// <summary>
        /// Static, because it touches only the passed environment. It writes Interface "1" and its
        /// name only when the value differs, so a second call makes no change on disk.
        /// </summary>
        private static void SetTableManagementAsXMLGeneric(Common14.MaitreD.Environment environment)
        {
            #region Pre requisite
            if (environment == null || environment.TableManagementConfigFile == null)
            {
                throw new Exception("Environment not complete enought to SetTableManagementAsXMLGeneric.");
            }
            #endregion

            try
            {
                // tm config data can be null, Helper.ReadConfigFile deal with it.
                CustomIniData tmConfigData = Common14.MaitreD.Helper.ReadConfigFile(environment.TableManagementConfigFile);
                if (tmConfigData.GetUniq("General", "Interface") != "1")
                {
                    // If not XmlGeneric, we set it.
                    tmConfigData.Set("General", "Interface", "1");
                    tmConfigData.Set("General", "InterfaceName", "Xml Générique");
                    // The we save the new file
                    tmConfigData.Save(environment.TableManagementConfigFile.FullName);
                    // The we validate this new config configuration.
                    environment.TableManagementConfigData = tmConfigData;
                }
            }
            catch (Exception x)
            {
                // table management config data are incorrect maybe.
                throw new Exception("Unable to SetTableManagementAsXMLGeneric", x);
            }
        }

        /// <summary>
        /// Saves only when the stored courtesy changes, using ordinal string equality. Repeated
        /// Adapt runs with the same path, or null against null, write nothing.
        /// </summary>
        private void SetCourtesy(string path)
        {
            var courtesy = this.Config.Courtesy;
            string selectedCourtesy = path;
            if (courtesy != selectedCourtesy)
            {
                this.Config.Courtesy = selectedCourtesy;
                Save();
            }
        }

        /// <summary>
        /// A null resume, meaning Adapt has not run, or a resume that is not adapted means no
        /// upload this pass. SyncHelper is given the same two-day span that Filter checks.
        /// </summary>
        public override void Sync(Scout.Worker14.Jobs.JobContext context, W32.Aws.AwsHelper awsHelper)
        {
            // Upload?
            if (this.AdaptationResume != null)
            {
                if (this.AdaptationResume.Adapted == true)
                {
                    SyncHelper(context, awsHelper, sc.MaitreD.FIBreadcrumb.Constants.ShapeName, TimeSpan.FromDays(2));
                }
            }
        }

        protected override object GetObject(FileInfo file)
        {
            // The hash starts as a placeholder that HandleHash later replaces, and the group id
            // reuses the context id.
            return new w_Artefact_FIBreadcrumb.W32Info
                (
                    bucketName: this.AwsContext.AwsHelper.Bucket,
                    objectContextId: this.AwsContext.Id,
                    objectWorkspaceId: this.AwsWorkspace.Id,
                    ObjectId: Guid.NewGuid(),
                    objectGroupId: this.AwsContext.Id, // we don't care.
                    file: file,
                    fileHash: "no-hash-computed");
        }

        protected override string GetObjectKey(object @object)
        {
            // The object must be the W32Info built by GetObject; any other type gives null from
            // the as cast, and the property read then throws.
            var w32 = @object as w_Artefact_FIBreadcrumb.W32Info;
            var key = w32.ObjectName;
            return key;
        }

        protected override void HandleHash(object @object, string hash)
        {
            var w32 = @object as w_Artefact_FIBreadcrumb.W32Info;
            w32.UpdateFileHash(hash);

        }

        protected override bool Filter(object @object)
        {
            var w32 = @object as w_Artefact_FIBreadcrumb.W32Info;

            #region More current files only
            // Age is measured against the current UTC time. A file last written three days ago has
            // an age above the two-day limit and is dropped, while one written a day ago passes on
            // to the hash checks.
            DateTime now = DateTime.UtcNow;
            TimeSpan requiredAge = TimeSpan.FromDays(2);
            TimeSpan age = now - w32.FileLastWriteTime.Value;
            if (requiredAge < age)
            {
                // The age of the file is to big, FIRST IN FIRST OUT.
                return false;
            }
            #endregion

            #region Previously known / blacklisted files
            // We don't want uploading twice the same file.
            // If a file has already be uploaded, we don't need to reupload it.
            if (Artefacts.Contains(w32.ObjectHash))
            {
                return false;
            }

            // We don't want reuploading previous failed uploads. Know also as tickets.
            if (Tickets.Contains(w32.ObjectHash))
            {
                return false;
            }
            #endregion

            return true;
        }

        protected override object SortKeySelector(FileInfo file, string key)
        {
            // Milliseconds from the file's last write to a fixed future instant, so newer files
            // get smaller keys. A file written one day after another has a key 86,400,000 lower.
            return (new DateTime(2099, 12, 31) - file.LastWriteTimeUtc).TotalMilliseconds;
        }

        protected override W_Pipe.Endpoint.FileDigestResult OnFile(W_Pipe.Endpoint.FileDigestData data)
        {
            var w32 = data.Object as w_Artefact_FIBreadcrumb.W32Info;

            try
            {
                // Add and Save run right after each upload. Any exception from the three calls is
                // returned as a FileDigestException instead of being thrown.
                var s3 = w32.Upload(this.AwsWorkspace.AwsHelper.S3Client);
                Artefacts.Add(s3);
                Artefacts.Save();
            }
            catch (Exception whatAGreatException)
            {
                var response = new W_Pipe.Endpoint.FileDigestException("Unable to upload to AwsWorkspace.", whatAGreatException);
                return response;
            }

            {
                var response = new W_Pipe.Endpoint.WhitelistResult("Successfully uploaded to S3.");
                return response;
            }
        }

        protected override W_Pipe.Endpoint.FileBlacklistResult OnBlackFile(W_Pipe.Endpoint.BlackFileDigestData data)
        {
            var w32 = data.Object as w_Artefact_FIBreadcrumb.W32Info;

            // The ticket keeps the artefact's context and workspace ids and its file hash, but is
            // grouped under the scout config id. Config.Id.Value throws if that id is null.
            var ticket = new w_Ticket_FIBreadcrumb.W32Info
                (
                    bucketName: this.AwsContext.AwsHelper.Bucket,
                    objectGroupId: this.Config.Id.Value,
                    objectContextId: w32.ObjectContextId.Value,
                    objectWorkspaceId: w32.ObjectWorkspaceId.Value,
                    ObjectId: Guid.NewGuid(),
                    file: w32.File,
                    fileHash: w32.FileHash
                );

            try
            {
                // The uploaded body is data.Exceptions, stored under the ticket's full name with
                // the ticket metadata and no tags.
                var s3File = this.AwsWorkspace.AwsHelper.S3_Upload
                (
                    key: ticket.ObjectFullName,
                    data: data.Exceptions,
                    tags: default(List<mF>),
                    meta: ticket.Metas.ToAwsMetas()
                    // No need to configure the upload
                );

                var s3 = new w_Ticket_FIBreadcrumb.S3Info(s3File, null);

                // Recording the ticket keeps Filter from offering this hash again. A failed upload
                // is returned as a BlacklistErrorResult and leaves Tickets unchanged.
                Tickets.Add(s3);
                Tickets.Save();
            }
            catch (Exception sideException)
            {
                var response = new W_Pipe.Endpoint.BlacklistErrorResult("Unable to upload to AwsWorkspace.", sideException);
                return response;
            }


            {
                var response = new W_Pipe.Endpoint.BlacklistSuccessResult("Successfully uploaded to S3.");
                return response;
            }
        }
    }
}
