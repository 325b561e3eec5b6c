using System.ComponentModel;
using System.ServiceProcess;

namespace Scout.Service14
{
    /// <summary>
    /// Registers the service with installutil and hands itself to the service's Installer hooks.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            var serviceInstaller = new ServiceInstaller {ServiceName = Service14.Name, StartType = ServiceStartMode.Automatic};
            Installers.Add(new ServiceProcessInstaller {Account = ServiceAccount.LocalSystem});
            Installers.Add(serviceInstaller);
            new Installer(serviceInstaller, this);
        }
    }
}
