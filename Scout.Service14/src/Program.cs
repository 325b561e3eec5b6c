/*
 * Runs one service of type T, first setting the static debug flag when the first argument is
 * exactly "debug".
 */
using System.ServiceProcess;

namespace Scout.Service14
{
    public static class Program
    {
        public static bool debug;

        public static void Main<T>(string[] args) where T : ServiceBase, new()
        {
            debug = (null!=args) && (args.Length>0) && (args[0] == "debug");
            ServiceBase.Run(new ServiceBase[] { new T() });
        }
    }
}
