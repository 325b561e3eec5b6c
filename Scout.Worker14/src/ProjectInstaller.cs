using System.ComponentModel;

namespace Scout.Worker14 {

    /// <summary>
    /// Lets installutil run the worker's Installer hooks.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer {

        public ProjectInstaller() {
            new Installer(this);
        }
    }
}
