/*
 * Installer hooks that stop the adapter executable before install, uninstall and rollback.
 */
using Scout.Common14;
using System.Configuration.Install;

namespace Scout.Worker14 {

    public class Installer : Win32InstallerProxy {

        public Installer(System.Configuration.Install.Installer installer) : base(installer) {
        }

        /// <summary>
        /// Executable(sender) comes from the base proxy. The same stop call is repeated in all
        /// three handlers.
        /// </summary>
        public override void OnBeforeUninstall(object sender, InstallEventArgs e) {
            Win32Helper.StopExecutableSafe(Executable(sender));
        }

        public override void OnBeforeInstall(object sender, InstallEventArgs e) {
            Win32Helper.StopExecutableSafe(Executable(sender));
        }

        public override void OnBeforeRollback(object sender, InstallEventArgs e) {
            Win32Helper.StopExecutableSafe(Executable(sender));
        }
    }
}
