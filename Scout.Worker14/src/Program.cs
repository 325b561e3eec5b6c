/*
 * Entry point that runs the worker as a SingleProgram and, if startup throws, writes the exception
 * as indented JSON to a crashes folder. Trace output is flushed on both paths.
 */
using Newtonsoft.Json;
using Scout.Common14;
using System;
using System.Diagnostics;
using System.IO;

namespace Scout.Worker14 {
    public static class Program {

        public static void Main(string[] args) {
            
            try {

                // The data folder given here is the same CommonApplicationData\RESTOCK\POSAdapter
                // tree that the catch block and HashRegistry use.
                var program = new SingleProgram<Worker, Config>(new Guid("09728c59-f489-42ea-8d70-f20b553a1d33"), System.Environment.SpecialFolder.CommonApplicationData, @"RESTOCK\POSAdapter", args);
                program.Start();

            } catch (Exception e) {
                var root = new System.IO.DirectoryInfo(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"RESTOCK\POSAdapter\crashes"));
                if (!root.Exists)
                    root.Create();
                // The file is named by local time to the second, in the pattern
                // yyyyMMddTHHmmss.json, so two crashes within one second write to the same file.
                System.IO.File.WriteAllText(new System.IO.FileInfo(System.IO.Path.Combine(root.FullName, string.Format(@"{0:yyyyMMddTHHmmss}.json", DateTime.Now))).FullName, Newtonsoft.Json.JsonConvert.SerializeObject(e, Formatting.Indented));
            }

            Trace.Flush();
        }
    }
}
