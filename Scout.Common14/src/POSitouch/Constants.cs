/*
 * Fixed names and a default inbound folder used to recognise and work with a POSitouch install.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;


namespace Scout.Common14.POSitouch {

	public class Constants
	{
		public static DirectoryInfo DefaultInboundDirectory => new DirectoryInfo(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"RESTOCK\POSAdapter\POSitouch\inbound"));

		public Constants() {

		}

		public static string Name = "POSitouch";

		public static string StartupProgramExecutableName = "posiw.exe";

		public static string BackOfficeExecutableName = "spcwin.exe";

		public static string BackOfficeConfigFileName = "spcwin.ini";

		public static string BackOfficeConfigVirtualSectionName = "VIRTUAL";

		/// <summary>
		/// Filled once at type initialization, so later assignments to StartupProgramExecutableName
		/// do not reach this list.
		/// </summary>
		public static readonly IEnumerable<String> SomeExecutableNames = new List<string>() {
			StartupProgramExecutableName,
			"positouchemulator.exe"
		};

	}

}
