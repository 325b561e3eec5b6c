/*
 * Uploads archive files to the AWS workspace as artefacts and records failures as tickets. Adapt
 * always reports success, and Sync hands the archive shape name to the base SyncHelper, which
 * drives the overrides below. GetObject wraps each file, HandleHash fills in its hash, and Filter
 * drops hashes already in Artefacts or Tickets. SortKeySelector orders files by their fiscal date.
 * OnFile uploads a file and records it in Artefacts, while OnBlackFile uploads the file's
 * exceptions as a ticket and records it in Tickets, so a file in either record is not offered
 * again.
 */
using mF = Amazon.S3.Model.Tag;
using sc = Scout.Common14;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Scout.Common14.Aws;
using Scout.Common14.MaitreD;
using W32 = Scout.Common14;
using W_Pipe = Scout.Common14.Pipe;
using w_Artefact_Archive = Scout.Common14.MaitreD.Archive.Artefact;
using w_Ticket_Archive = Scout.Common14.MaitreD.Archive.Ticket;

namespace Scout.Worker14.Scouting.MaitreD
{
    public class ArchiveAdaptationResume : AdaptationResume
    {
    }

    public class ArchiveScout : Scout<w_Artefact_Archive.S3Info, w_Ticket_Archive.S3Info, ArchiveAdaptationResume>
    {
        public ArchiveScout(ScoutConfig config, Action save, AwsContext awsContext, AwsWorkspace awsWorkspace) : base(config, save, awsContext, awsWorkspace, "Scout.Worker14.Scouting.MaitreD.ArchiveScout")
        {

        }

        public override void Adapt(Environment environment, Scout.Worker14.Jobs.JobContext context, W32.Aws.AwsHelper awsHelper)
        {
            // environment must be non-null, since it is written without a check. The same resume
            // goes to both the environment and the scout, and Sync below runs whatever the resume
            // says.
            environment.MaitreDArchiveAdaptation = new ArchiveAdaptationResume { Adapted = true }; // that's always the case for now.
            this.AdaptationResume = environment.MaitreDArchiveAdaptation;
        }

        public override void Sync(Scout.Worker14.Jobs.JobContext context, W32.Aws.AwsHelper awsHelper)
        {
            SyncHelper(context, awsHelper, sc.MaitreD.Archive.Constants.ShapeName);
        }

        protected override object GetObject(FileInfo file)
        {
            // The hash starts as a placeholder string that HandleHash later replaces. The group id
            // reuses the context id.
            return new w_Artefact_Archive.W32Info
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
            // The object must be the W32Info built by GetObject: any other type gives null from
            // the as cast, and reading ObjectName then throws.
            var w32 = @object as w_Artefact_Archive.W32Info;
            var key = w32.ObjectName;
            return key;
        }

        protected override void HandleHash(object @object, string hash)
        {
            var w32 = @object as w_Artefact_Archive.W32Info;
            w32.UpdateFileHash(hash);

        }

        protected override bool Filter(object @object)
        {
            var w32 = @object as w_Artefact_Archive.W32Info;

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
            // Files are ordered by the fiscal date parsed from the file name; the key argument is
            // not used.
            return file.Name.ExtractFiscalDate(null);
        }

        protected override W_Pipe.Endpoint.FileDigestResult OnFile(W_Pipe.Endpoint.FileDigestData data)
        {
            var w32 = data.Object as w_Artefact_Archive.W32Info;

            try
            {
                // The record is added and saved right after each upload. An exception from the
                // upload, the Add or the Save is returned as a FileDigestException instead of
                // being thrown.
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
            var w32 = data.Object as w_Artefact_Archive.W32Info;

            // The ticket keeps the artefact's context and workspace ids and its file hash, but is
            // grouped under the scout config id. Config.Id.Value throws if that id is null.
            var ticket = new w_Ticket_Archive.W32Info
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
                // The object body is data.Exceptions, stored under the ticket's full name with the
                // ticket metadata and no tags.
                var s3File = this.AwsWorkspace.AwsHelper.S3_Upload
                (
                    key: ticket.ObjectFullName,
                    data: data.Exceptions,
                    tags: default(List<mF>),
                    meta: ticket.Metas.ToAwsMetas()
                    // No need to configure the upload
                );

                var s3 = new w_Ticket_Archive.S3Info(s3File, null);

                // Recording the ticket after a successful upload keeps Filter from offering this
                // hash again. A failed upload is returned as a BlacklistErrorResult and leaves
                // Tickets unchanged.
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
