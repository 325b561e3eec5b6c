/*
 * Worker-side AWS context that only passes its id and worker AWS config to the shared base class.
 */
namespace Scout.Worker14 {
    public class AwsContext : global::Scout.Common14.Aws.AwsContext {
        public AwsContext(System.Guid id, global::Scout.Common14.WorkerAwsConfig config) : base(id, config) {
        }
    }
}
