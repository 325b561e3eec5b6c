/*
 * Probes the POSitouch back office and fills Context.Environment.POSitouch with directories,
 * config data, program paths and the inbound directory, then continues to
 * WorkerEnvironment__Micros_PipeDirectives.
 */
using System;
using Amazon.S3;
using Newtonsoft.Json;
using Scout.Common14;

using Scout.Common14.POSitouch;

namespace Scout.Worker14.Jobs
{
using Environment = Scout.Common14.POSitouch.Environment;
   public class WorkerEnvironment__POSitouch_Base : Job
   {
      public Environment Environment { get { return Context.Environment.POSitouch; } }
   }

   [JobStatus("POSConfigSearch")]
   [JobOnException(typeof(WorkerEnvironment__Ack))]
   public class WorkerEnvironment__Posi_FindThings : WorkerEnvironment__POSitouch_Base
   {
      public override Type Do()
      {
         // The five lookups share one try block, so the first failure skips the rest and leaves
         // those properties as they were.
         try
         {
            Environment.BackOfficeDirectory = Helper.FindBackOfficeDirectory();
            Environment.BackOfficeConfigFile = Helper.FindBackOfficeConfig(Environment.BackOfficeDirectory);
            Environment.BackOfficeConfigData = Helper.ReadBackOfficeConfig(Environment.BackOfficeConfigFile);
            Environment.StartupProgram = Helper.FindStartupProgramExecutable(Environment.BackOfficeDirectory);
            Environment.BackOfficeProgram = Helper.FindBackOfficeProgramExecutable(Environment.BackOfficeDirectory);
         }
         catch (Exception)
         {
         }

         // These steps run even when the lookups above failed. FindVirtualPaths then gets whatever
         // BackOfficeConfigData holds, and the inbound directory is derived from the virtual paths
         // together with the environment-variable path.
         Environment.InboundPathFromEnvVars = Helper.FindInboundPathFromEnvVar();
         Environment.VirtualPaths = Helper.FindVirtualPaths(Environment.BackOfficeConfigData);
         Environment.InboundDirectory = Helper.FindInboundDirectory(Environment.VirtualPaths, Environment.InboundPathFromEnvVars);
         // Stores the value TouchInboundDirectory returns for the chosen inbound directory.
         Environment.TouchInboundException = Helper.TouchInboundDirectory(Environment.InboundDirectory);

         return typeof(WorkerEnvironment__Micros_PipeDirectives);
      }
   }

}
