/*
 * Installs and removes the mail server's Windows service and prepares or wipes its data. The
 * constructor runs first: it reads the stored settings, chooses the database type when no
 * connection string exists yet, and builds the service and process installers with their service
 * dependencies. During install, OnBeforeInstall warns when the chosen folder differs from the
 * recorded program path. OnAfterInstall then writes the service description, creates the database
 * and data folders, moves old folders into the common application data folder and refreshes the
 * web folder. On uninstall, OnBeforeUninstall can set cancelUninstall, which the child
 * BeforeUninstall handlers and OnAfterUninstall check; otherwise it stops the service and may wipe
 * all data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Galranex.MailServer.Data;
using Galranex.MailServer.Settings;
using Galranex.MailServer.SettingsInterfaces;
using Galranex.MailServer.Utils;

namespace ObtaLor
{
	/// <summary>
	/// RunInstaller(true) lets installer tools that scan the assembly, such as InstallUtil or setup
	/// custom actions, create and run this class.
	/// </summary>
	[RunInstaller(true)]
	public class GalraNexServiceInstaller : System.Configuration.Install.Installer
	{
		#region defaults

		/// <summary>
		/// The registry lookups in AddServiceDescription and GetImagePath spell this name out in
		/// their key paths, so a change here has to be made there too.
		/// </summary>
		public const string defaultServiceName = "GalraNexMailServerNet";
		// The default display name for service in service management console.
		public const string defaultServiceDisplayName = "GalraNex Mail Server for .NET";
		// The default description in service management console.
		public const string defaultServiceDescription = "Implements SMTP, POP3, IMAP protocols, and mail delivery service";

		#endregion defaults

		/// <summary>
		/// Common application data folder plus a fixed subfolder, ending in a backslash so file and
		/// folder names can be appended directly.
		/// </summary>
		private string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ArGoSoft\MailServer.Net\";

		/// <summary>
		/// Writes the text into the Description value of the service's registry key. It needs the
		/// key to exist, so it is only useful after the service has been installed. A failure to
		/// open or write the key is ignored.
		/// </summary>
		public void AddServiceDescription(string description)
		{
			RegistryKey rk = null;

			try
			{
				rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\GalraNexMailServerNet", true);
			}
			catch (Exception)
			{
				rk = null;
			}

			if (rk != null)
			{
				try
				{
					rk.SetValue("Description", description);
				}
				catch (Exception)
				{
				}
				rk.Close();
			}
		}

		/// <summary>
		/// Set by the constructor: true when the settings held no connection string. OnAfterInstall
		/// reads it to decide whether to move old folders.
		/// </summary>
		private bool newInstall = true;
		/// <summary>
		/// Eventlog, plus the local SQL Server instance when one is used, so the service starts
		/// only after those services.
		/// </summary>
		private string[] servicesDependedOn = null;

        /// <summary>
        /// Reads the service's ImagePath (the path of its executable) from the registry. Returns ""
        /// when the key is missing, or when the value is missing and ToString throws inside the
        /// try. The result may still be in quotes, so callers unquote it before taking its
        /// directory.
        /// </summary>
        private string GetImagePath()
		{
			string ret = "";

			RegistryKey rk = null;

			try
			{
				rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\GalraNexMailServerNet", false);
			}
			catch (Exception)
			{
				rk = null;
			}

			if (rk != null)
			{
				try
				{
					ret = rk.GetValue("ImagePath").ToString().Trim();
				}
				catch (Exception)
				{
				}
				rk.Close();
			}

			return ret;
		}

		/// <summary>
		/// Failures to delete, such as a locked file, are ignored so the wipe can go on with the
		/// next item.
		/// </summary>
		private void DeleteFileIfExists(string fileName)
		{
			if (File.Exists(fileName))
			{
				try
				{
					File.Delete(fileName);
				}
				catch (Exception)
				{

				}
			}
		}

		/// <summary>
		/// Wipes all server data. It drops the database unless that database lives on a remote SQL
		/// Server. It then deletes the database and settings files next to the service executable
		/// and in the app data folder, and empties every configured data folder. Any exception
		/// stops the rest of the wipe and is shown in a message box.
		/// </summary>
		private void WipeUsersAndSettings()
		{
			try
			{
				IServerSettings settings = new XmlServerSettings();

				// A remote SQL database is left alone; SQLite or a local SQL instance is dropped,
				// and the bool tells the drop call which engine it is.
				if (!((settings.SqlInstance == "Remote") && settings.DbType.Equals("sql")))
				{
					try
					{
						Mailboxes.DropMailServerDataDb(settings.ConnectionString, settings.DbType.Equals("sql"));
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
					}
				}

				// The service executable's folder comes from the registry ImagePath, because this
				// folder can differ from the app data folder.
				DeleteFileIfExists(Path.GetDirectoryName(StringUtils.Unquote(GetImagePath())) + "\\MailServerData.db");
				DeleteFileIfExists(Path.GetDirectoryName(StringUtils.Unquote(GetImagePath())) + "\\MailServerData.s3db");
				DeleteFileIfExists(appDataDir + "MailServerData.db");
				DeleteFileIfExists(appDataDir + "MailServerData.s3db");
				DeleteFileIfExists(appDataDir + "Settings.xml");
				DeleteFileIfExists(appDataDir + "Settings-Backup.xml");
				DeleteFileIfExists(appDataDir + "Webhooks.xml");
				DeleteFileIfExists(appDataDir + "WebhookOptions.xml");

				IOUtils.WipeDirectory(settings.UsersPath);
				IOUtils.WipeDirectory(Path.GetDirectoryName(StringUtils.Unquote(GetImagePath())) + "\\_logs\\");
				IOUtils.WipeDirectory(settings.LogPath);
				IOUtils.WipeDirectory(settings.SharedPath);
				IOUtils.WipeDirectory(Path.GetDirectoryName(StringUtils.Unquote(GetImagePath())) + "\\_outbox\\");
				IOUtils.WipeDirectory(appDataDir + "_outbox\\");
				IOUtils.WipeDirectory(settings.OutboxPath);
				IOUtils.WipeDirectory(settings.WebPath);
				IOUtils.WipeDirectory(settings.ArchivePath);
			}
			catch (Exception ex)
			{
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
		}

        /// <summary>
        /// Stops the service if it is running and then waits a fixed 5 seconds without checking
        /// that it reached Stopped. Errors from Stop are ignored; errors opening the controller or
        /// reading its status are shown.
        /// </summary>
        private void StopService()
        {
            try
            {
                var ctl = new ServiceController(defaultServiceName);

                if (ctl.Status == ServiceControllerStatus.Running)
                {
                    try
                    {
                        ctl.Stop();

                        System.Threading.Thread.Sleep(5000);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

		/// <summary>
		/// Runs before any install or uninstall step. The order matters: the data folder and
		/// imported registry settings must exist before the settings are read for decisions. An
		/// empty connection string marks a fresh install.
		/// </summary>
		public GalraNexServiceInstaller()
		{
			try
			{
				IServerSettings settings = new XmlServerSettings();

				CreateDataDirectory();

				string serviceInstance = "";

				if (String.IsNullOrEmpty(settings.ConnectionString))
				{
					newInstall = true;
					// pick instance of SQL server, if available

					List<string> instances = ServiceUtils.GetSqlServerInstances();

					bool sql = false;

					// SQL is only considered when at least one SQL Server instance is found and
					// ProceedWithSql agrees.
					if (instances.Count > 0)
						sql = ProceedWithSql();


					if (sql)
					{
						string instanceName = GetInstanceName(instances);

						settings.SqlInstance = instanceName;

						settings.ConnectionString = settings.SqlConnString;
						settings.DbType = "sql";

						serviceInstance = instanceName;
					}
					else
					{
						// OnAfterInstall later replaces this connection string with the path of
						// the created SQLite file.
						settings.DbType = "sqlite";
						settings.ConnectionString = "TempConnString";
					}
				}
				else
				{
					newInstall = false;

					if (settings.DbType.Equals("sql"))
					{
						// A case-insensitive match on "Remote" means the database is on another
						// machine, so there is no local service to depend on.
						if (String.Compare(settings.SqlInstance, "Remote", true) != 0)
							serviceInstance = settings.SqlInstance;
					}
				}

				if (!String.IsNullOrEmpty(serviceInstance))
				{
					servicesDependedOn = new string[] { "Eventlog", serviceInstance };
				}
				else
				{
					servicesDependedOn = new string[] { "Eventlog" };
				}

				serviceProcessInstaller = new ServiceProcessInstaller();

				// The service runs as LocalSystem, so the username and password stay empty.
				serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
				serviceProcessInstaller.Username = "";
				serviceProcessInstaller.Password = "";

				serviceInstaller = new ServiceInstaller();
				serviceInstaller.ServiceName = defaultServiceName;
				serviceInstaller.DisplayName = defaultServiceDisplayName;
				serviceInstaller.ServicesDependedOn = servicesDependedOn;
				serviceInstaller.StartType = ServiceStartMode.Automatic;

				serviceProcessInstaller.BeforeUninstall += new InstallEventHandler(ServiceProcessInstaller_BeforeUninstall);
				serviceInstaller.BeforeUninstall += new InstallEventHandler(ServiceInstaller_BeforeUninstall);

				// The framework installs the child installers in this order and uninstalls them in
				// reverse.
				Installers.Add(serviceInstaller);
				Installers.Add(serviceProcessInstaller);
			}
			catch (Exception ex)
			{
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                throw;
            }
		}

		/// <summary>
		/// Set only by OnBeforeUninstall when the user declines after the support check. The
		/// BeforeUninstall handlers then throw, and OnAfterUninstall skips reporting.
		/// </summary>
		private bool cancelUninstall = false;

		/// <summary>
		/// Raised when the child service installer begins uninstalling; throwing here stops its
		/// removal when the user cancelled.
		/// </summary>
		void ServiceInstaller_BeforeUninstall(object sender, InstallEventArgs e)
		{
			if (cancelUninstall)
			{
				throw new InstallException("Service uninstall cancelled");
			}
		}

		void ServiceProcessInstaller_BeforeUninstall(object sender, InstallEventArgs e)
		{
			if (cancelUninstall)
			{
				throw new InstallException("Service process uninstall cancelled");
			}
		}

		private System.ServiceProcess.ServiceInstaller serviceInstaller = null;
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller = null;

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// The base call runs first, so the service and its registry key exist before the
		/// description is written. INSTALLDIR is the folder passed in by setup. If the program
		/// folder already holds MailServerData.s3db, that database is kept and the folder creation
		/// below is skipped.
		/// </summary>
		protected override void OnAfterInstall(IDictionary savedState)
		{
			base.OnAfterInstall(savedState);

			try
			{
				bool oldDatabase = false;
				AddServiceDescription(defaultServiceDescription);
				string progPath = Context.Parameters["INSTALLDIR"];

				IServerSettings settings = new XmlServerSettings();

				string dbSourcePath = progPath + "\\_dbtmp\\";

				if (!settings.DbType.Equals("sql"))
				{
					oldDatabase = File.Exists(progPath + "\\MailServerData.s3db");

					if (!oldDatabase)
					{
						bool bRes = false;
						// Builds a new SQLite database in the app data folder from the files setup
						// placed in _dbtmp, and points both connection strings at it, for example
						// "Data Source=<appDataDir>MailServerData.db".
						Mailboxes.CreateSQLiteDatabase(appDataDir, dbSourcePath, ref bRes);
						settings.ConnectionString = string.Format("Data Source={0}MailServerData.db", appDataDir);
						settings.SQLiteConnString = settings.ConnectionString;
						settings.SqlInstance = "";
					}
				}
				else if (settings.SqlInstance != "Remote")
				{
					// A local SQL instance gets its database created here; a remote one is
					// expected to exist already.
					Mailboxes.CreateMailServerDataDb(settings.ConnectionString, this.appDataDir, dbSourcePath, false);
				}

				if (settings.ProgramPath == "")
					settings.ProgramPath = progPath;

				if (!oldDatabase)
				{
					string usersPath = settings.UsersPath;
					if (!Directory.Exists(usersPath))
						Directory.CreateDirectory(usersPath);
					settings.UsersPath = usersPath;

					string logsPath = settings.LogPath;
					if (!Directory.Exists(logsPath))
						Directory.CreateDirectory(logsPath);
					settings.LogPath = logsPath;

					string sharedPath = settings.SharedPath;
					if (!Directory.Exists(sharedPath))
						Directory.CreateDirectory(sharedPath);
					settings.SharedPath = sharedPath;

					string outboxPath = appDataDir + "_outbox\\";
					settings.OutboxPath = outboxPath;
					if (!Directory.Exists(outboxPath))
						Directory.CreateDirectory(outboxPath);
				}

				// On a fresh install, _users, _logs and _shared folders left in the program folder
				// are moved into app data, and the settings are pointed there.
				if (newInstall)
				{
					if (Directory.Exists(progPath + "\\_users\\"))
					{
						MoveFolder(progPath + "\\_users\\", appDataDir + "_users\\");
						settings.UsersPath = appDataDir + "_users\\";
					}
					if (Directory.Exists(progPath + "\\_logs\\"))
					{
						MoveFolder(progPath + "\\_logs\\", appDataDir + "_logs\\");
						settings.LogPath = appDataDir + "_logs\\";
					}
					if (Directory.Exists(progPath + "\\_shared\\"))
					{
						MoveFolder(progPath + "\\_shared\\", appDataDir + "_shared\\");
						settings.SharedPath = appDataDir + "_shared\\";
					}
				}

				// An existing web folder is first moved to a sibling whose name starts with "~",
				// then emptied if it still exists. It is then recreated and filled from the
				// program's _web folder, so the newly installed web files replace the old ones.
				if (Directory.Exists(settings.WebPath))
				{
					string newdir = MakeBackupDirectoryName(settings.WebPath);
					MoveFolder(settings.WebPath, newdir);
					if (Directory.Exists(settings.WebPath))
					{
						IOUtils.WipeDirectory(settings.WebPath);
					}
				}
				IOUtils.CreateDirectory(settings.WebPath);
				IOUtils.CopyDirectory(progPath + "_web\\", settings.WebPath);

				// A failure to register the install is ignored so it cannot fail setup.
				try
				{
					RegisterInstall();
				}
				catch (Exception)
				{
				}
			}
			catch (Exception ex)
			{
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                throw;
			}
		}

		/// <summary>
		/// Reports the uninstall unless it was cancelled; a reporting failure is ignored.
		/// </summary>
		protected override void OnAfterUninstall(IDictionary savedState)
		{
			base.OnAfterUninstall(savedState);

			if (!cancelUninstall)
			{
				try
				{
					RegisterUninstall();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Only runs the check when a settings file exists and both paths are known. Each path is
		/// trimmed of trailing backslashes and given exactly one, then compared case-insensitively,
		/// so "C:\Mail" and "c:\mail\" match. Answering Yes throws, which aborts setup after the
		/// catch shows the message.
		/// </summary>
		protected override void OnBeforeInstall(IDictionary savedState)
		{
			base.OnBeforeInstall(savedState);

			try
			{
				if (File.Exists(XmlServerSettings.SettingsFileName))
				{
					IServerSettings settings = new XmlServerSettings();

					string installDir = Context.Parameters["INSTALLDIR"];
					string oldProgPath = settings.ProgramPath;

					if (String.IsNullOrEmpty(installDir) || String.IsNullOrEmpty(oldProgPath))
						return;

					char[] delims = { '\\' };
					oldProgPath = oldProgPath.TrimEnd(delims).Trim() + "\\";
					installDir = installDir.TrimEnd(delims).Trim() + "\\";

					if (String.Compare(oldProgPath, installDir, true) != 0)
					{
						if (MessageBox.Show("It appears, that you have a previous installation of Mail Server\r\nin directory " + oldProgPath + ".\r\nIt is recommended that you install the server in the same directory.\r\nClick YES to cancel setup, and start it again, selecting the original setup directory,\r\nor NO to continue.", "Previous Installation Detected", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
						{
							throw new InstallException("Setup aborted");
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
				throw;
			}
		}

		/// <summary>
		/// The support check runs before the base call, so a No answer cancels before anything is
		/// removed. It only applies after a fixed start date and when the licence's support date
		/// has passed. Afterwards the service is stopped, and the data is wiped only after two
		/// confirmations whose default button is the safe choice.
		/// </summary>
		protected override void OnBeforeUninstall(IDictionary savedState)
		{
			IServerSettings settings = new XmlServerSettings();

			DateTime supportExpires = Security.GetSupportExpires(settings.License);
			DateTime checkStart = new DateTime(2019, 9, 1);

			if (DateTime.Now > checkStart && supportExpires < DateTime.Now)
			{
				DialogResult res = MessageBox.Show(string.Format("Your support expired on {0:MMM dd yyyy}. You will be unable to install new versions until you extend your support.\r\nDo you still want to proceed?", supportExpires), "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly);

				if (res == DialogResult.No)
				{
					cancelUninstall = true;
					throw new InstallException("Uninstall has been aborted.");
				}
			}

			base.OnBeforeUninstall(savedState);

			StopService();

			if (MessageBox.Show("Do you want to keep user accounts, including\r\ncurrent emails, and server settings?\r\nPlease select YES if you are upgrading to new version!!!", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.No)
			{
				if (MessageBox.Show("You are just about to wipe out all your mail server settings,\r\nincluding your licensing information.  Are you sure you want to proceed?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
					WipeUsersAndSettings();
			}
		}

		/// <summary>
		/// Paths whose first characters differ (for example "C:\..." and "D:\...") are treated as
		/// being on different drives, where Directory.Move cannot work, so the folder is copied and
		/// the source emptied. On the same drive, an existing target is wiped first because
		/// Directory.Move fails when the target exists.
		/// </summary>
		private void MoveFolder(string srcFolder, string dstFolder)
		{
			if (srcFolder.ToUpper().ToCharArray()[0] != dstFolder.ToUpper().ToCharArray()[0])
			{
				IOUtils.CopyDirectory(srcFolder, dstFolder);
				IOUtils.WipeDirectory(srcFolder);
			}
			else
			{
				if (Directory.Exists(dstFolder))
				{
					IOUtils.WipeDirectory(dstFolder);
				}

				Directory.Move(srcFolder, dstFolder);
			}
		}

		/// <summary>
		/// Puts "~" before the last path part and ends the result with a backslash: "C:\data\web\"
		/// splits into C:, data and web, and becomes "C:\data\~web\".
		/// </summary>
		private string MakeBackupDirectoryName(string directoryName)
		{
			char[] delims = { '\\' };
			string[] items = directoryName.Split(delims, StringSplitOptions.RemoveEmptyEntries);
			int len = items.Length;
			items[len - 1] = "~" + items[len - 1];

			System.Text.StringBuilder res = new System.Text.StringBuilder();

			foreach (string s in items)
			{
				res.Append(s + "\\");
			}

			return res.ToString();
		}

		private void RegisterUninstall()
		{
			XmlServerSettings settings = new XmlServerSettings();

			com.galranex.www.Validation val = new com.galranex.www.Validation();

			val.Url = @"https://www.validation.example/ValidationServer/Validation.asmx";

			string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "(32)";
			val.SubmitUninstall(0, settings.License, version);
		}

		/// <summary>
		/// Same as RegisterUninstall, but reports an install.
		/// </summary>
		private void RegisterInstall()
		{
			XmlServerSettings settings = new XmlServerSettings();

			com.galranex.www.Validation val = new com.galranex.www.Validation();

			val.Url = @"https://www.validation.example/ValidationServer/Validation.asmx";

			string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "(32)";
			val.SubmitInstall(0, settings.License, version);
		}

		/// <summary>
		/// A SQL instance already stored in the settings wins. Otherwise a single found instance is
		/// taken without asking, and several are offered in a dialog. Cancelling the dialog returns
		/// "", which leaves the service depending on Eventlog only.
		/// </summary>
		private string GetInstanceName(List<string> installedInstances)
		{
			IServerSettings settings = new XmlServerSettings();

			if (settings.SqlInstance == "")
			{
				if (installedInstances.Count == 1)
				{
					settings.SqlInstance = installedInstances[0];
					return installedInstances[0];
				}
				else
				{
					using (PickInstanceForm dlg = new PickInstanceForm(installedInstances))
					{
						if (dlg.ShowDialog() == DialogResult.OK)
						{
							string retVal = dlg.GetSelected();

							settings.SqlInstance = retVal;

							return retVal;
						}
						else
						{
							return "";
						}
					}
				}
			}
			else
				return settings.SqlInstance;
		}

		public bool ProceedWithSql()
		{
			return false;
		}

		/// <summary>
		/// Creates the app data folder, if missing, before importing settings from the registry.
		/// </summary>
		private void CreateDataDirectory()
		{
			if (!Directory.Exists(appDataDir))
				Directory.CreateDirectory(appDataDir);

			XmlServerSettings.ImportRegistrySettings();
		}

	}
}
