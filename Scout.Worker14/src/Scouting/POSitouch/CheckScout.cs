/*
 * Uploads check files to the AWS workspace as artefacts and records upload failures as tickets.
 * Adapt always reports success, and Sync passes the check shape name to the base SyncHelper, which
 * uses the overrides below. GetObject wraps each file, and HandleHash fills in its hash. Filter
 * passes files named with a leading d or D and otherwise skips hashes already in Artefacts or
 * Tickets. Files are ordered newest first, OnFile uploads and records the artefact, and
 * OnBlackFile uploads the collected exceptions as a ticket.
 */
using mF = Amazon.S3.Model.Tag;
using sc = Scout.Common14;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Scout.Common14.Aws;
using W32 = Scout.Common14;
using W_Pipe = Scout.Common14.Pipe;
using w_Artefact_Check = Scout.Common14.POSitouch.Check.Artefact;
using w_Ticket_Check = Scout.Common14.POSitouch.Check.Ticket;

namespace Scout.Worker14.Scouting.POSitouch
{
    public class CheckAdaptationResume : AdaptationResume
    {
    }

    public class CheckScout : Scout<w_Artefact_Check.S3Info, w_Ticket_Check.S3Info, CheckAdaptationResume>
    {
        public CheckScout(ScoutConfig config, Action save, AwsContext awsContext, AwsWorkspace awsWorkspace) : base(config, save, awsContext, awsWorkspace, "Scout.Worker14.Scouting.POSitouch.CheckScout")
        {

        }

        public override void Adapt(Environment environment, Scout.Worker14.Jobs.JobContext context, W32.Aws.AwsHelper awsHelper)
        {
            // environment must be non-null, since it is written without a check. Sync below runs
            // whatever this resume says.
            environment.POSitouchCheckAdaptation = new CheckAdaptationResume { Adapted = true }; // that's always the case for now.
            this.AdaptationResume = environment.POSitouchCheckAdaptation;
        }

        public override void Sync(Scout.Worker14.Jobs.JobContext context, W32.Aws.AwsHelper awsHelper)
        {
            SyncHelper(context, awsHelper, sc.POSitouch.Check.Constants.ShapeName);
        }

        protected override object GetObject(FileInfo file)
        {
            // The hash starts as a placeholder that HandleHash later replaces, and the group id
            // reuses the context id.
            return new w_Artefact_Check.W32Info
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
            // the as cast, and reading ObjectName then throws.
            var w32 = @object as w_Artefact_Check.W32Info;
            var key = w32.ObjectName;
            return key;
        }

        protected override void HandleHash(object @object, string hash)
        {
            var w32 = @object as w_Artefact_Check.W32Info;
            w32.UpdateFileHash(hash);

        }

        protected override bool Filter(object @object)
        {
            var w32 = @object as w_Artefact_Check.W32Info;

            // The check is case-sensitive, so only a lowercase or uppercase d counts. Such files
            // return true before the Artefacts and Tickets checks, so they are offered on every
            // sync even after an upload or a ticket.
            if (w32.FileName.StartsWith("d") || w32.FileName.StartsWith("D"))
            {
                return true;
            }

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
            // sort first. A file written an hour after another has a key 3,600,000 lower.
            return (new DateTime(2099, 12, 31) - file.LastWriteTimeUtc).TotalMilliseconds;
        }

        protected override W_Pipe.Endpoint.FileDigestResult OnFile(W_Pipe.Endpoint.FileDigestData data)
        {
            var w32 = data.Object as w_Artefact_Check.W32Info;

            try
            {
                // Add and Save run right after each upload. Any exception from the three calls is
                // returned as a FileDigestException, not thrown.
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
            var w32 = data.Object as w_Artefact_Check.W32Info;

            // The ticket keeps the artefact's context and workspace ids and its file hash, but is
            // grouped under the scout config id. Config.Id.Value throws if that id is null.
            var ticket = new w_Ticket_Check.W32Info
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

                var s3 = new w_Ticket_Check.S3Info(s3File, null);

                // Recording the ticket stops later syncs from offering this hash again, except for
                // d and D files, which Filter passes first. An upload failure is returned as a
                // BlacklistErrorResult and leaves Tickets unchanged.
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
