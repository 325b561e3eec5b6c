// Stand-in for POSitouch's posiw.exe (and, built a second time, its spcwin.exe): a program that
// carries the version information the adapter reads and runs until it is stopped. The adapter
// takes the folder it runs in as POSitouch's back office.
// Build: mcs -out:<back office>/posiw.exe stubs/positouch/posiw.cs
using System.Reflection;
using System.Threading;

[assembly: AssemblyProduct("POSitouch")]
[assembly: AssemblyVersion("6.0.0.0")]
[assembly: AssemblyFileVersion("6.0.0.0")]

static class Program
{
    static void Main()
    {
        Thread.Sleep(Timeout.Infinite);
    }
}
