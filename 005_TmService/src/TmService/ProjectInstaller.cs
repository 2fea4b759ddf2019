/*
 * Registers the service with the installation tools: it installs under the name TmWinService, runs
 * as LocalSystem and starts automatically, with the description and display name set in
 * InitializeComponent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;

namespace TmService
{
    /// <summary>
    /// RunInstaller(true) lets installation tools find and run this installer from the assembly.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        private Container components = null;

        public ProjectInstaller()
        {
            bool initialized = false;
            try
            {
                // This call is required by the Designer.
                this.InitializeComponent();
                initialized = true;
            }
            finally
            {
                // If InitializeComponent throws, the base installer is disposed before the
                // exception leaves the constructor.
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Runs the Garbenix FAST interpreter, manages devices and scripts, receives commands from the FAST user interface and configures the system accordingly";
            this.serviceInstaller1.DisplayName = "Garbenix FAST service";
            this.serviceInstaller1.ServiceName = "TmWinService";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic; 
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

        }
        #endregion
    }
}
