/*
 * Registers the web service with the Windows service installer tooling, using name constants that
 * the service itself also reads. The constructor reads the XML server settings to decide service
 * dependencies, runs the service as LocalSystem with automatic start, and on error logs, shows a
 * message box and rethrows. After installation the service description is written straight into
 * the registry. Progress is appended to InstallLog.log under the common application data folder,
 * and failures to write it are ignored.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.ServiceProcess;

using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Data;

namespace Galranex.Service.Web
{
    [RunInstaller(true)]
    public class WebServiceInstaller : Installer
    {
        /// <summary>
        /// Must match the service's ServiceName and the registry path in AddServiceDescription,
        /// which both use this constant.
        /// </summary>
        public const string defaultServiceName = "GalraNexMailServerWeb";
        public const string defaultServiceDisplayName = "GalraNex Mail Server Web Service";
        public const string defaultServiceDescription = "Implements web interface service";
        /// <summary>
        /// Ends with a backslash so the log file name can be appended directly.
        /// </summary>
        readonly string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\GalraNex\\" +
                           "MailServer.Net\\";
        readonly ServiceInstaller serviceInstaller = null;
        readonly ServiceProcessInstaller serviceProcessInstaller = null;

        /// <summary>
        /// Opens the service key for writing; if opening throws or the key is absent, nothing is
        /// written, and a failed SetValue is ignored before the key is closed.
        /// </summary>
        public void AddServiceDescription(string description)
        {
            RegistryKey key;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + defaultServiceName, true);
            }
            catch
            {
                key = null;
            }

            if (key != null)
            {
                try
                {
                    key.SetValue("Description", description);
                }
                catch { }
                key.Close();
            }
        }

        /// <summary>
        /// Every exception is swallowed so logging can never abort an install.
        /// </summary>
        private void AddToInstallLog(string str)
        {
            try
            {
                using (StreamWriter sr = new StreamWriter(appDataDir + "InstallLog.log", true))
                {
                    sr.WriteLine(String.Format("{0} - Web  - {1}", DateTime.Now, str));
                }
            }
            catch
            {
            }
        }

        public WebServiceInstaller()
        {
            InitializeComponent();
            try
            {
                AddToInstallLog("Initializing installer");
                IServerSettings serverInfo = new XmlServerSettings(true);
                serviceProcessInstaller = new ServiceProcessInstaller
                                              {
                                                  Account = ServiceAccount.LocalSystem,
                                                  Username = "",
                                                  Password = ""
                                              };
                // Eventlog is always a dependency; the SQL instance is added only when DbType
                // equals "sql" (case-sensitive), the instance is non-empty and it is not "Remote"
                // in any casing. For example, "sql" with "MSSQLSERVER" gives {Eventlog,
                // MSSQLSERVER}, while "remote" gives {Eventlog}.
                string[] dependencyList = (serverInfo.DbType.Equals("sql") && serverInfo.SqlInstance != "" && 
                    String.Compare(serverInfo.SqlInstance,"Remote",true) != 0)
                    ? dependencyList = new[] { "Eventlog", serverInfo.SqlInstance }
                    : new[] { "Eventlog" };
                serviceInstaller = new ServiceInstaller
                                       {
                                           ServiceName = WebServiceInstaller.defaultServiceName,
                                           DisplayName = WebServiceInstaller.defaultServiceDisplayName,
                                           ServicesDependedOn = dependencyList,
                                           StartType = ServiceStartMode.Automatic
                                       };
                Installers.Add(serviceInstaller);
                Installers.Add(serviceProcessInstaller);
            }
            catch (Exception ex)
            {
                AddToInstallLog("Error in ServiceInstaller initialization: " + ex.Message);
                // DefaultDesktopOnly lets the box appear on the default desktop during a
                // non-interactive install.
                MessageBox.Show(ex.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // Rethrowing makes installer construction fail instead of installing a
                // half-configured service.
                throw;
            }
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            AddToInstallLog("Starting OnAfterInstall");
            // The base install runs first, so the service key exists when the description is
            // written.
            base.OnAfterInstall(savedState);
            AddServiceDescription(WebServiceInstaller.defaultServiceDescription);
            AddToInstallLog("Added Service Description");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        private System.ComponentModel.IContainer components = null;

        #endregion
    }
}
