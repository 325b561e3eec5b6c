/*
 * Writes an exception to the System.Diagnostics trace listeners: first its full JSON serialization
 * as an error, then the message and stack trace of the exception and of its direct inner exception
 * only.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace Scout.Common14
{
    public static class ExceptionExtensions
    {
        public static void Trace(this Exception e)
        {
            System.Diagnostics.Trace.TraceError(JsonConvert.SerializeObject(e));
            System.Diagnostics.Trace.WriteLine(e.Message);
            System.Diagnostics.Trace.WriteLine(e.StackTrace);
            if (e.InnerException != null)
            {
                System.Diagnostics.Trace.WriteLine(e.InnerException.Message);
                System.Diagnostics.Trace.WriteLine(e.InnerException.StackTrace);
            }
        }
    }
}
