using System.Configuration.Install;
using System.IO;

namespace Scout.Common14
{
    /// <summary>
    /// Hooks a program's own install steps to the events of the installer that hosts it.
    /// </summary>
    public class Win32InstallerProxy
    {
        public Win32InstallerProxy(Installer installer)
        {
            installer.BeforeInstall += OnBeforeInstall;
            installer.BeforeUninstall += OnBeforeUninstall;
            installer.Committed += OnCommitted;
            installer.BeforeRollback += OnBeforeRollback;
        }

        public virtual void OnBeforeInstall(object sender, InstallEventArgs e)
        {
        }

        public virtual void OnBeforeUninstall(object sender, InstallEventArgs e)
        {
        }

        public virtual void OnCommitted(object sender, InstallEventArgs e)
        {
        }

        public virtual void OnBeforeRollback(object sender, InstallEventArgs e)
        {
        }

        /// <summary>
        /// The program being installed, as installutil names it; Mono's installutil gives no
        /// context, and the program is then the assembly of the hosting installer.
        /// </summary>
        protected FileInfo Executable(object sender)
        {
            var installer = (Installer)sender;
            return new FileInfo(installer.Context?.Parameters["assemblypath"] ?? installer.GetType().Assembly.Location);
        }
    }
}
