using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Linq;

namespace Obnofen.SoftwareLicenseUtility
{
    /// <summary>
    /// Handles the installation, commit, rollback, and uninstallation lifecycle of the License Removal Utility. 
    /// Encrypts configuration sections during installation.
    /// </summary>
    [RunInstaller(true)]
    public class LicenseInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseInstaller"/> class and sets up the required components.
        /// </summary>
        public LicenseInstaller() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Performs the installation step by protecting configuration sections. 
        /// Retrieves configuration section names, provider names, and file paths from installation parameters.
        /// </summary>
        /// <param name="stateSaver">An object that stores the state of the installation for later retrieval during rollback or uninstallation.</param>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Values come from the installer context parameters. A key that is not supplied gives
            // null.
            string sectionName1 = Context.Parameters["sectionName1"];
            string sectionName2 = Context.Parameters["sectionName2"];
            string provName = Context.Parameters["provName"];
            string configPath = Context.Parameters["configPath"];
            string executablePath = Context.Parameters["assemblypath"];

            // Each section is protected in both the configPath file and the assembly's own config
            // file, so both copies end up encrypted.
            ProtectSection(sectionName1, provName, configPath);
            ProtectSection(sectionName1, provName, executablePath);
            ProtectSection(sectionName2, provName, configPath);
            ProtectSection(sectionName2, provName, executablePath);
        }

        /// <summary>
        /// Commits the installation transaction.
        /// </summary>
        /// <param name="stateSaver">A dictionary containing state information to be preserved during the commit operation.</param>
        public override void Commit(IDictionary stateSaver)
        {
            base.Commit(stateSaver);
        }

        /// <summary>
        /// Rolls back the installation to its previous state.
        /// </summary>
        /// <param name="stateSaver">A dictionary containing state information saved during installation, used to restore the application to its prior configuration.</param>
        public override void Rollback(IDictionary stateSaver)
        {
            base.Rollback(stateSaver);
        }

        /// <summary>
        /// Uninstalls the product from the system.
        /// </summary>
        /// <param name="stateSaver">An IDictionary object containing saved state information used during the uninstallation process.</param>
        public override void Uninstall(IDictionary stateSaver)
        {
            base.Uninstall(stateSaver);
        }

        /// <summary>
        /// Protects a configuration section using the specified protected configuration provider.
        /// </summary>
        /// <param name="sectionName">The name of the configuration section to be protected.</param>
        /// <param name="provName">The name of the protected configuration provider to use for encryption.</param>
        /// <param name="exeFilePath">The path to the application executable file whose configuration section will be protected.</param>
        /// <remarks>
        /// This method opens the application's configuration file, checks if the specified section is already protected, 
        /// applies encryption using the provided provider if not already protected, and saves the changes.
        /// </remarks>
        private void ProtectSection(string sectionName, string provName, string exeFilePath)
        {
            // ".config" is appended, so pass the executable path without it. For example,
            // "C:\App\Tool.exe" opens "C:\App\Tool.exe.config".
            ExeConfigurationFileMap map = new ExeConfigurationFileMap {
                ExeConfigFilename = exeFilePath + ".config"
            };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            // Returns null when the section is not declared in that file. The next line then
            // throws, and the install fails.
            ConfigurationSection section = config.GetSection(sectionName);
            // Skips a section that is already protected, so rerunning the install does not encrypt
            // it a second time.
            if (!section.SectionInformation.IsProtected)
            {
                section.SectionInformation.ProtectSection(provName);
            }
            // ForceSave makes the section get written even when it was already protected, since
            // Modified mode otherwise skips unchanged sections.
            section.SectionInformation.ForceSave = true;
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Releases the unmanaged resources and optionally releases the managed resources used by the LicenseInstaller component.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; False to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the components required for the license installation process.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
