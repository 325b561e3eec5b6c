/*
 * Worker AWS workspace that adds a cached listing of artefact and ticket objects, plus upload
 * overloads that forward to AwsHelper.S3_Upload.
 */
using Amazon.S3.Model;
using Scout.Common14.Aws;
using System.Collections.Generic;
using System.IO;

namespace Scout.Worker14 {
    public class AwsWorkspace : global::Scout.Common14.Aws.AwsWorkspace {
        public AwsWorkspace(System.Guid id, AwsContext context) : base(id, context) {
        }

        private List<S3Object> _Artefacts_and_Tickets;
        /// <summary>
        /// The first call lists objects by the context id and the ".artefact" and ".ticket"
        /// endings. Later calls on the same instance return that cached list and do not list again,
        /// so objects uploaded after the first call are not in it.
        /// </summary>
        public List<S3Object> Artefacts_and_Tickets() {
            if (_Artefacts_and_Tickets == null)
                _Artefacts_and_Tickets = AwsHelper.S3_ListObj(Context.Id.ToString(), new List<string>() { ".artefact", ".ticket" });
            return _Artefacts_and_Tickets;
        }

        public void Upload(string key, object data) {
            // Each overload passes only the key and the data, and null for the three remaining
            // arguments.
            AwsHelper.S3_Upload(key, data, null, null, null);
        }

        public void Upload(string key, string data) {
            AwsHelper.S3_Upload(key, data, null, null, null);
        }

        public void Upload(string key, System.IO.FileInfo data) {
            AwsHelper.S3_Upload(key, data, null, null, null);
        }


    }

}
