/*
 * Stops the executable returned by Executable(sender) before install, uninstall and rollback, and
 * starts it again only once the install is committed.
 */
using Scout.Common14;
using System.Configuration.Install;

namespace Scout.App14
{
    public class Installer : Win32InstallerProxy
    {
        public Installer(System.Configuration.Install.Installer installer) : base(installer) { }

        public override void OnBeforeInstall(object sender, InstallEventArgs e)
        {
            Win32Helper.StopExecutableSafe(Executable(sender));
        }

        public override void OnBeforeUninstall(object sender, InstallEventArgs e)
        {
            Win32Helper.StopExecutableSafe(Executable(sender));
        }

        /// <summary>
        /// Starting here rather than after install means a rolled-back install leaves the
        /// executable stopped.
        /// </summary>
        public override void OnCommitted(object sender, InstallEventArgs e)
        {
            Win32Helper.StartExecutableSafe(Executable(sender));
        }

        public override void OnBeforeRollback(object sender, InstallEventArgs e)
        {
            Win32Helper.StopExecutableSafe(Executable(sender));
        }
    }
}
