/*
 * Wraps each scanned file in a W32Info, which starts with a placeholder hash that HandleHash later
 * overwrites. Filter drops any file whose ObjectHash already appears in Artefacts or Tickets.
 * Accepted files are uploaded to S3 and their S3Info is added to Artefacts. For blacklisted files,
 * the digest exceptions are uploaded under a new ticket's name and recorded in Tickets. Both lists
 * therefore grow as files are handled, and later Filter calls see each recorded hash. Adapt only
 * marks the run as adapted, and Sync does nothing.
 */
using System;
using System.Linq;
using Scout.Common14.Aws;
using Scout.Common14.Aws.Extensions;
using Scout.Common14.Configuration.AppSettings;
using Scout.Common14.MaitreD;
using Scout.Common14.MaitreD.Archive.Artefact;
using Scout.Common14.Pipe.Endpoint;
using Scout.Worker14.Helpers;
using Scout.Worker14.Jobs;
using Scout.Worker14.Scout;
using Scout.Worker14.Scouting.Micros;
using File = System.IO.File;
using MaitreD = Scout.Common14.MaitreD;
using Ticket = Scout.Common14.MaitreD.Archive.Ticket;
using S3Info = Scout.Common14.MaitreD.Archive.Artefact.S3Info;
using W32Info = Scout.Common14.MaitreD.Archive.Artefact.W32Info;

namespace Scout.Worker14.Scouting.Micros
{
    public class MicrosCheckScout : Scout<S3Info, Ticket.S3Info, MicrosApiAdaptationResume>
    {
        public MicrosCheckScout(ScoutConfig config, Action save, AwsContext awsContext, AwsWorkspace awsWorkspace) : base(config, save, awsContext, awsWorkspace)
        {
        }

        public override void Adapt(Environment environment, JobContext context, AwsHelper awsHelper)
        {
            // The same instance goes to the environment and to this scout, so changes made through
            // either one are visible to both.
            environment.MicrosApiAdaptationResume = AdaptationResume = new MicrosApiAdaptationResume
            {
                Adapted = true
            };
        }

        public override void Sync(JobContext context, AwsHelper awsHelper)
        {
        }

        protected override object GetObject(System.IO.FileInfo file)
        {
            return new W32Info(AwsContext.AwsHelper.Bucket, AwsContext.Id, AwsWorkspace.Id, Guid.NewGuid(), AwsContext.Id, file, "no-hash-computed");
        }

        protected override string GetObjectKey(object @object)
        {
            // Every object reaching this method and those below must be the W32Info built by
            // GetObject, because the `as` cast returns null for any other type.
            return (@object as W32Info).ObjectName;
        }

        protected override void HandleHash(object @object,string hash)
		{
			(@object as W32Info).UpdateFileHash(hash);
		}

		protected override bool Filter(object @object)
		{
			var file = @object as W32Info;
			// Returning false excludes the file, so a hash that was already uploaded or ticketed
			// is not processed again.
			if (Artefacts.Any(x => x.ObjectHash == file.ObjectHash))
				return false;
			if (Tickets.Any(x => x.ObjectHash == file.ObjectHash))
				return false;

			return true;
		}

        protected override object SortKeySelector(System.IO.FileInfo file, string key)
        {
            // Files are ordered by the fiscal date parsed from their name, and the key argument is
            // not used.
            return MaitreD.Helper.ExtractFiscalDate(file.Name);
        }

        protected override FileDigestResult OnFile(FileDigestData data)
        {
            var w32Info = data.Object as W32Info;

            try
            {
                // A thrown upload leaves Artefacts unchanged, and the failure is returned as a
                // result instead of being propagated.
                var s3Info = w32Info.Upload(AwsWorkspace.AwsHelper.S3Client);

                Artefacts.Add(s3Info);
            }
            catch (Exception ex)
            {
                return new FileDigestException("Unable to upload to AwsWorkspace.", ex);
            }

            return new WhitelistResult("Successfully uploaded to S3.");
        }

        protected override FileBlacklistResult OnBlackFile(BlackFileDigestData data)
        {
            var w32Info = data.Object as W32Info;
            
            // Each `.Value` read on these nullable ids throws if the id is unset.
            var ticket = new Ticket.W32Info(AwsContext.AwsHelper.Bucket, Config.Id.Value, w32Info.ObjectContextId.Value, w32Info.ObjectWorkspaceId.Value, Guid.NewGuid(), w32Info.File, w32Info.FileHash);

            try
            {
				// The ticket's content is the digest exceptions, stored under the ticket's full
				// name with its metas converted to AWS metadata.
				var s3File = AwsWorkspace.AwsHelper.S3_Upload(ticket.ObjectFullName, data.Exceptions, null, ticket.Metas.ToAwsMetas(), null);
				Tickets.Add(new Ticket.S3Info(s3File, null));
            }
            catch (Exception ex)
            {
                return new BlacklistErrorResult("Unable to upload to AwsWorkspace.", ex);
            }

            return new BlacklistSuccessResult("Successfully uploaded to S3.");
        }
    }
}
