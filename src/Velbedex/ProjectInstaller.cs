/*
 * Registers the Velbedex Windows service at install time: it runs under the LocalService account
 * with automatic, delayed start, and it is started as soon as installation finishes.
 */
using System.Timers;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;


namespace Velbedex
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller VelbedexProcessInstaller1;
        private ServiceInstaller VelbedexserviceInstaller1;
        private System.ComponentModel.IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Runs after every installer in Installers has finished, so the service is registered and
        /// can be found by ServiceName; otherwise ServiceController.Start throws.
        /// </summary>
        private void ProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
           
            using (var sc = new ServiceController(VelbedexserviceInstaller1.ServiceName))
            {
                sc.Start();
            }
        }

        private void VelbedexserviceInstaller1_BeforeInstall(object sender, InstallEventArgs e)
        {
        }

        private void VelbedexProcessInstaller1_BeforeInstall(object sender, InstallEventArgs e)
        {
            string currentDirectory = System.IO.Directory.GetCurrentDirectory();
            System.IO.File.WriteAllText("c:\\data.txt", "sds" + currentDirectory);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both installers are added to Installers so that their account and start settings are
        /// applied, and AfterInstall is wired here, so automatic start-up relies on the constructor
        /// calling this method.
        /// </summary>
        private void InitializeComponent()
        {
            this.VelbedexProcessInstaller1 = new ServiceProcessInstaller();
            this.VelbedexserviceInstaller1 = new ServiceInstaller();
            // 
            // VelbedexProcessInstaller1
            // 
            this.VelbedexProcessInstaller1.Account = ServiceAccount.LocalService;
            this.VelbedexProcessInstaller1.Password = null;
            this.VelbedexProcessInstaller1.Username = null;
            this.VelbedexProcessInstaller1.BeforeInstall += new InstallEventHandler(this.VelbedexProcessInstaller1_BeforeInstall);
            // 
            // VelbedexserviceInstaller1
            // 
            this.VelbedexserviceInstaller1.DelayedAutoStart = true;
            this.VelbedexserviceInstaller1.Description = "Velbedex servis gönderim işlemleri ve zamanlamaya bagli islemleri gerceklestirir";
            this.VelbedexserviceInstaller1.DisplayName = "Velbedex";
            this.VelbedexserviceInstaller1.ServiceName = "VelbedexService";
            this.VelbedexserviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.VelbedexserviceInstaller1.BeforeInstall += new InstallEventHandler(this.VelbedexserviceInstaller1_BeforeInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
                this.VelbedexProcessInstaller1,
                this.VelbedexserviceInstaller1});
            this.AfterInstall += new InstallEventHandler(this.ProjectInstaller_AfterInstall);
        }
       
    }
}
