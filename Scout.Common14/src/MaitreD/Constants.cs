using System;
using System.Collections.Generic;

namespace Scout.Common14.MaitreD
{
    public class Constants
    {
        public static string Name = "Maitre'D Suite";
        /// <summary>
        /// The expected prefix for a product version, for example 7.x.
        /// </summary>
        public static string SupportedVersionPrefix = @"7.";
        public static string BackOfficeConfigName = @"bo.ini";
        /// <summary>
        /// The process names whose command lines are searched for the settings path.
        /// </summary>
        public static readonly IEnumerable<string> SomeExecutableNames = new List<string>
        {
            @"bo.exe"
            , @"bosrv.exe"
            , @"gioaccessserver.exe"
            , @"bosrveft.exe"
            , @"mdwebclient.exe"
            , @"mdtransserver.exe"
         };
        //The back office looks at this location to look for its config file
        /*
         MDWebClient
         /FPath:"C:\Program Files\Simphony Restock\bo.ini"

         MDTransServer
         /FPath:"C:\Program Files\Simphony Restock\bo.ini"

         GIOAccessServer
         /PATH "C:\Program Files\Simphony Restock\bo.ini"

         BO.Exe
         /fC:\PROGRA~2\MICROS\BACKOF~1\bo.ini

         BOSRVEFT.Exe
         /f "C:\Program Files\Simphony Restock\bo.ini"
     */
        public static readonly IEnumerable<string> BackOfficeConfigCommandLineArgumentPatterns = new List<string>
        {
            @"(?<=/f)([^/]+)(\\{0})" // .*(bo.ini)
            , @"(?<=/f)({0})"
        };
        //Then, it should look here:
        //  /PD"C:\Program Files\Simphony Restock\Data 7.0\"
        public static readonly IEnumerable<string> BackOfficeDataDirectoryCommandLineArgumentPatterns = new List<string>
        {
            @"(?<=\/PD)(\S*)(?:\s)*"
        };
        /// <summary>
        /// Date and invoice range for an archive.
        /// </summary>
        public class ArchiveInfo
        {
            public DateTime Date { get; set; }
            public Int32 FirstInvoice { get; set; }
            public Int32 LastInvoice { get; set; }
        }
    }
}
