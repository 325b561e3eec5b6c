/*
 * Hooks a Windows service's install steps through Win32InstallerProxy overrides, all keyed on the
 * ServiceName of the given ServiceInstaller. Before install, uninstall and rollback it calls
 * Win32Helper.StopServiceSafe, and after commit it calls StartServiceSafe.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using Scout.Common14;

namespace Scout.Service14
{
    public class Installer: Win32InstallerProxy
    {
        protected ServiceInstaller ServiceInstaller { get; set; }

        /// <summary>
        /// The wrapped framework installer goes to the base, and the ServiceInstaller is kept only
        /// for its ServiceName.
        /// </summary>
        public Installer(ServiceInstaller serviceInstaller, System.Configuration.Install.Installer installer): base(installer)
        {
            ServiceInstaller = serviceInstaller;
        }

        public override void OnBeforeInstall(object sender, InstallEventArgs e)
        {
            Win32Helper.StopServiceSafe(ServiceInstaller.ServiceName);
        }

        public override void OnBeforeUninstall(object sender, InstallEventArgs e)
        {
            Win32Helper.StopServiceSafe(ServiceInstaller.ServiceName);
        }

        public override void OnCommitted(object sender, InstallEventArgs e)
        {
            Win32Helper.StartServiceSafe(ServiceInstaller.ServiceName);
        }

        public override void OnBeforeRollback(object sender, InstallEventArgs e)
        {
            Win32Helper.StopServiceSafe(ServiceInstaller.ServiceName);
        }
    }
}
