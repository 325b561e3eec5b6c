// Stand-in for Veloce's back-office server velsrv.exe: a program that carries the version
// information the adapter reads (product "Veloce") and runs until it is stopped.
// Build: mcs -out:<folder>/velsrv.exe stubs/veloce/velsrv.cs
using System.Reflection;
using System.Threading;

[assembly: AssemblyProduct("Veloce")]
[assembly: AssemblyVersion("12.0.0.0")]
[assembly: AssemblyFileVersion("12.0.0.0")]

static class Program
{
    static void Main()
    {
        Thread.Sleep(Timeout.Infinite);
    }
}
