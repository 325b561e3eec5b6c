/*
 * Holds a job run's data and copies it into and out of a Quartz JobDataMap through public
 * properties found by reflection. To writes only the properties Json.NET would serialize, and From
 * sets a property for each key in the map.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Quartz;

namespace Scout.Common14
{
    public class JobContext<TJob, TJobWorker, TJobContext> where TJob : Job<TJob, TJobWorker, TJobContext>, new() where TJobWorker : JobWorker<TJob, TJobWorker, TJobContext>, new() where TJobContext : JobContext<TJob, TJobWorker, TJobContext>, new()
    {
        public Guid? Id { get; set; }

        public DateTime? Date { get; set; }
        public TJobWorker Worker { get; set; }

        #region ctors

        public JobContext()
        {
        }

        public JobContext(Guid id, DateTime date)
            : this()
        {
            Id = id;
            Date = date;
        }

        #endregion //ctors

        public JobDataMap To()
        {
            Type type = this.GetType();
            JobDataMap datamap = new JobDataMap();
            foreach (string property in JObject.FromObject(this).Properties().Select(x => x.Name).ToList())
            {
                // Each serialized name must equal a public property name, or GetProperty returns
                // null and the next call throws.
                PropertyInfo info = type.GetProperty(property);
                datamap.Add(property, info.GetValue(this, null));
            }

            return datamap;
        }

        public void From(JobDataMap data)
        {
            Type type = this.GetType();
            foreach (string key in data.Keys)
            {
                // Each key must name a writable public property whose type accepts the stored
                // value, or the call throws.
                type.GetProperty(key).SetValue(this, data[key], null);
            }
        }

        public void From(IJobExecutionContext context)
        {
            // MergedJobDataMap combines the job detail's data with the trigger's, and the
            // trigger's values win on shared keys.
            From(context.MergedJobDataMap);
        }
    }
}
