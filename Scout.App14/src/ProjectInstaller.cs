using System.ComponentModel;

namespace Scout.App14
{
    /// <summary>
    /// Lets installutil run the app's Installer hooks.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            new Installer(this);
        }
    }
}
