/*
 * Discovers the MaitreD installation through a fixed sequence of jobs that write into
 * Context.Environment.MaitreD. The jobs find the config files, read the back-office config, and
 * derive the program, data and archive directories from it. They then look up floor-interface and
 * table-management settings and list the executables. Each step uses values set by earlier ones,
 * so the order must be kept. The last step returns
 * WorkerEnvironment__Veloce_FindBackOfficeProcessInfo, which is also the type every JobOnException
 * attribute here names.
 */
using System;

using Scout.Common14;

using Scout.Common14.MaitreD;

namespace Scout.Worker14.Jobs
{
using Environment = Scout.Common14.MaitreD.Environment;

   public class WorkerEnvironment__MaitreD_Base : Job
   {
      /// <summary>
      /// The jobs below mix this shortcut with the full Context.Environment.MaitreD path; both read
      /// the same property.
      /// </summary>
      public Environment Environment { get { return Context.Environment.MaitreD; } }
   }

   [JobStatus("POSConfigSearch")]
   [JobOnException(typeof(WorkerEnvironment__Veloce_FindBackOfficeProcessInfo))]
   public class WorkerEnvironment__MaitreD_FindConfigs : WorkerEnvironment__MaitreD_Base
   {
      public override Type Do()
      {
         // The environment-variable result is passed as input to the config lookups that follow.
         Environment.BackOfficeConfigFileFromEnvVars = Helper.FindBackOfficeConfigFileFromEnvVars();
         Environment.BackOfficeConfigFile = Helper.FindBackOfficeConfig(Environment.BackOfficeConfigFileFromEnvVars);
         Environment.TableManagementConfigFile = Helper.FindBackOfficeConfig(Environment.BackOfficeConfigFileFromEnvVars);

         return typeof(WorkerEnvironment__MaitreD_ReadConfig);
      }
   }

   [JobStatus("POSConfigAnalysis")]
   [JobOnException(typeof(WorkerEnvironment__Veloce_FindBackOfficeProcessInfo))]
   public class WorkerEnvironment__MaitreD_ReadConfig : WorkerEnvironment__MaitreD_Base
   {
      public override Type Do()
      {
         // Reads the file chosen above; the later directory lookups depend on this data.
         Context.Environment.MaitreD.BackOfficeConfigData = Helper.ReadConfigFile(Context.Environment.MaitreD.BackOfficeConfigFile);

         return typeof(WorkerEnvironment__MaitreD_FindDirectories);
      }
   }

   [JobStatus("POSConfigAdaptation")]
   [JobOnException(typeof(WorkerEnvironment__Veloce_FindBackOfficeProcessInfo))]
   public class WorkerEnvironment__MaitreD_FindDirectories : WorkerEnvironment__MaitreD_Base
   {
      public override Type Do()
      {
         Context.Environment.MaitreD.ProgramDirectory = Helper.FindProgramDirectory(Context.Environment.MaitreD.BackOfficeConfigData);
         Context.Environment.MaitreD.DataDirectory = Helper.FindDataDirectory(Context.Environment.MaitreD.BackOfficeConfigData);

         // The archive directory is derived from DataDirectory, so it must be computed after that
         // is set.
         Context.Environment.MaitreD.ArchiveDirectory = Helper.FindArchiveDirectory(Context.Environment.MaitreD.DataDirectory);

         return typeof(WorkerEnvironment__MaitreD_FloorInterface);
      }
   }

   [JobStatus("POSConfigAdaptation")]
   [JobOnException(typeof(WorkerEnvironment__Veloce_FindBackOfficeProcessInfo))]
   public class WorkerEnvironment__MaitreD_FloorInterface : WorkerEnvironment__MaitreD_Base
   {
      public override Type Do()
      {
         // Each lookup below has its own catch, so one failure does not stop the others. A lookup
         // that throws leaves its property unassigned.
         try
         {
            Context.Environment.MaitreD.FloorInterfaceDirectory = Helper.FindFloorInterfaceDirectory(Context.Environment.MaitreD.BackOfficeConfigData);
         }
         catch
         {
         }

         try
         {
            // Takes FloorInterfaceDirectory from the step above, which is still unset if that
            // lookup threw.
            Context.Environment.MaitreD.FloorInterfaceDirectoryCandidate = Helper.FindFloorInterfaceDirectoryCandidate(Context.Environment.MaitreD.FloorInterfaceDirectory, Context.Environment.MaitreD.BackOfficeConfigData);
         }
         catch
         {
         }

         try
         {
            // Replaces the TableManagementConfigFile set in FindConfigs with one found under
            // DataDirectory.
            Context.Environment.MaitreD.TableManagementConfigFile = Helper.FindTableManagementConfig(Context.Environment.MaitreD.DataDirectory);

            // Data is read only when the file exists. A null file result throws here and is
            // swallowed, which leaves the data unset.
            if (Context.Environment.MaitreD.TableManagementConfigFile.Exists)
               Context.Environment.MaitreD.TableManagementConfigData = Helper.ReadConfigFile(Context.Environment.MaitreD.TableManagementConfigFile);
         }
         catch
         {
         }

         return typeof(WorkerEnvironment__MaitreD_FindExecutables);
      }
   }

   [JobStatus("EnvironmentAnalysis")]
   [JobOnException(typeof(WorkerEnvironment__Veloce_FindBackOfficeProcessInfo))]
   public class WorkerEnvironment__MaitreD_FindExecutables : WorkerEnvironment__MaitreD_Base
   {
      public override Type Do()
      {
         // Lists executables from ProgramDirectory, set two steps earlier.
         Context.Environment.MaitreD.BackOfficeExecutables = Helper.FindExecutables(Context.Environment.MaitreD.ProgramDirectory);

         return typeof(WorkerEnvironment__Veloce_FindBackOfficeProcessInfo);
      }
   }
}
