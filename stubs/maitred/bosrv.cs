// Stand-in for Maitre'D's back-office server, bosrv.exe. The worker only reads the version information
// of the file in PathProgram, so this program carries that and does nothing else.
// Build: mcs -out:bosrv.exe bosrv.cs (version 7), or mcs -define:V6 -out:bosrv.exe bosrv.cs (version 6).
using System.Reflection;

[assembly: AssemblyProduct("Maitre'D Suite")]
#if V6
[assembly: AssemblyFileVersion("6.5.0.0")]
[assembly: AssemblyInformationalVersion("6.5.0.0")]
#else
[assembly: AssemblyFileVersion("7.0.0.0")]
[assembly: AssemblyInformationalVersion("7.0.0.0")]
#endif

static class Program
{
    static void Main()
    {
    }
}
