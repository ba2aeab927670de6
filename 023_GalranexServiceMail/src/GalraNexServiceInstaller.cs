/*
 * Installs the mail server as a Windows service and manages its data across install, upgrade and
 * uninstall. The constructor reads the existing settings to tell a fresh install from an upgrade,
 * picks the service dependencies and registers the service and process installers. OnBeforeInstall
 * warns when an earlier install recorded a different program directory, and OnAfterInstall
 * prepares the database, data folders and web folder and then reports the install to a validation
 * web service. OnBeforeUninstall checks support expiry, stops the service and may wipe all data;
 * its cancelUninstall flag is shared with the BeforeUninstall handlers and OnAfterUninstall.
 * appDataDir is the common root for the log, settings, database and moved folders.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;

using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;

namespace Galranex.Service.Mail
{
	/// <summary>
	/// Installer class.
	/// </summary>
	[RunInstaller(true)]
	public class GalraNexServiceInstaller : Installer
	{
		/// <summary>
		/// The registry key opened by AddServiceDescription and GetImagePath and the service that
		/// StopService controls are both found under this name, so changing it affects all three.
		/// </summary>
		public const string defaultServiceName = "GalraNexMailServerNet";
		public const string defaultServiceDisplayName = "GalraNex Mail Server Mail Services";
		public const string defaultServiceDescription = "Implements SMTP, POP3, IMAP protocols, and mail delivery service";
		/// <summary>
		/// Ends with a slash so callers can append file or folder names directly, e.g. appDataDir +
		/// "InstallLog.log".
		/// </summary>
		private readonly string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/GalraNex/MailServer.Net/";

		/// <summary>
		/// The constructor sets this to false when the settings already hold a connection string;
		/// OnAfterInstall reads it to decide whether to move old folders out of the program
		/// directory.
		/// </summary>
		private readonly bool newInstall = true;
		/// <summary>
		/// Always starts with "Eventlog"; the constructor adds a local SQL instance name when the
		/// settings name one.
		/// </summary>
		private readonly string[] servicesDependedOn = null;
		/// <summary>
		/// Set only in OnBeforeUninstall when the user declines. The two BeforeUninstall handlers
		/// and OnAfterUninstall all read it.
		/// </summary>
		private bool cancelUninstall = false;

		private readonly ServiceInstaller serviceInstaller = null;
		private readonly ServiceProcessInstaller serviceProcessInstaller = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public GalraNexServiceInstaller()
		{
			// Any failure is logged, shown in a desktop dialog and rethrown, so setup does not go
			// on with an incomplete installer collection.
			try
			{
				AddToInstallLog("Initializing installer");

				// Specify setup parameters
				var serverSettings = new XmlServerSettings(true);
				// Log lines are appended only when this folder exists, and write errors are
				// swallowed, so a line logged before the folder is created can be lost.
				CreateDataDirectory();

				string sqlSvcName = "";

				// An empty connection string is taken as a fresh install: SQLite is chosen and the
				// connection string is given a fixed temporary non-empty value.
				if (String.IsNullOrEmpty(serverSettings.ConnectionString)) // We are on a fresh install
				{
					AddToInstallLog("Proceeding with new installation");
					newInstall = true;
					AddToInstallLog("Proceeding with SQLite");
					serverSettings.DbType = "sqlite";
					serverSettings.ConnectionString = "TempConnString";
				}
				else  // upgrading
				{
					newInstall = false;
					if (serverSettings.DbType.Equals("sql"))
					{
						AddToInstallLog("Proceeding with existing SQL server installation");
						// A local instance becomes a service dependency. "Remote" is compared
						// ignoring case, so "remote" or "REMOTE" adds no dependency.
						if (String.Compare(serverSettings.SqlInstance, "Remote", true) != 0)
							sqlSvcName = serverSettings.SqlInstance;
					}
					else
					{
						AddToInstallLog("Proceeding with existing SQLite installation");
					}
				}

				// Example: SqlInstance "MSSQLSERVER" gives { "Eventlog", "MSSQLSERVER" }; a SQLite
				// install or a remote instance gives { "Eventlog" }.
				if (!String.IsNullOrEmpty(sqlSvcName))
				{
					servicesDependedOn = new string[] { "Eventlog", sqlSvcName };
				}
				else
				{
					servicesDependedOn = new string[] { "Eventlog" };
				}

				// Runs as LocalSystem; the empty user name and password are not used for that
				// account type.
				serviceProcessInstaller = new ServiceProcessInstaller
				{
					Account = ServiceAccount.LocalSystem,
					Username = "",
					Password = ""
				};

				serviceInstaller = new ServiceInstaller
				{
					ServiceName = defaultServiceName,
					DisplayName = defaultServiceDisplayName,
					ServicesDependedOn = servicesDependedOn,
					StartType = ServiceStartMode.Automatic
				};

				// The same flag guards both child installers, so one declined uninstall makes each
				// of them throw.
				serviceProcessInstaller.BeforeUninstall += ServiceProcessInstaller_BeforeUninstall;
				serviceInstaller.BeforeUninstall += ServiceInstaller_BeforeUninstall;

				// Add installers to collection. Order is not important.
				Installers.Add(serviceInstaller);
				Installers.Add(serviceProcessInstaller);
			}
			catch (Exception e)
			{
				AddToInstallLog("Error in ServiceInstaller initialization: " + e.Message);
				MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
				throw;
			}
		}

		private void ServiceInstaller_BeforeUninstall(object sender, InstallEventArgs e)
		{
			if (cancelUninstall)
			{
				throw new InstallException("Service uninstall cancelled");
			}
		}

		private void ServiceProcessInstaller_BeforeUninstall(object sender, InstallEventArgs e)
		{
			if (cancelUninstall)
			{
				throw new InstallException("Service process uninstall cancelled");
			}
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Saves the service description into the registry
		/// </summary>
		/// <param name="description"></param>
		public void AddServiceDescription(string description)
		{
			// The service key is opened for writing. A failure to open it or to write to it is
			// swallowed, so a missing key or missing rights leaves the service without a
			// description and raises no error.
			Microsoft.Win32.RegistryKey key;
			try
			{
				key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + defaultServiceName, true);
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
				catch
				{
				}

				key.Close();
			}
		}

		/// <summary>
		/// Just writes install log
		/// </summary>
		/// <param name="str">string to add</param>
		private void AddToInstallLog(string str)
		{
			try
			{
				// Appends one line per call, e.g. "<local time> - Mail - Initializing installer".
				// Errors are ignored so logging never interrupts setup.
				using (var sw = new StreamWriter(appDataDir + "InstallLog.log", true))
				{
					sw.WriteLine(String.Format("{0} - Mail - {1}", DateTime.Now, str));
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Retrieves the program path from the registry
		/// </summary>
		/// <returns>program path</returns>
		private string GetImagePath()
		{
			// Returns "" when the key or its ImagePath value is missing. The value may be quoted,
			// which is why callers unquote it before taking its directory.
			string imagePath = "";
			Microsoft.Win32.RegistryKey key;
			try
			{
				key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + defaultServiceName, false);
			}
			catch
			{
				key = null;
			}

			if (key != null)
			{
				try
				{
					imagePath = key.GetValue("ImagePath").ToString().Trim();
				}
				catch
				{
				}

				key.Close();
			}

			return imagePath;
		}

		/// <summary>
		/// Deletes file if it exists
		/// </summary>
		/// <param name="fileName"></param>
		private static void DeleteFileIfExists(string fileName)
		{
			// Delete failures are ignored, so a locked file stays behind without an error.
			if (File.Exists(fileName))
			{
				try
				{
					File.Delete(fileName);
				}
				catch
				{
				}
			}
		}


		/// <summary>
		/// Rempves all users and settings during installation
		/// </summary>
		private void WipeUsersAndSettings()
		{
			try
			{
				AddToInstallLog("Wiping users and settings");
				// The settings are loaded before the settings files are deleted below, so their
				// folder paths stay usable for the wipes that follow.
				IServerSettings serverSettings = new XmlServerSettings(true);

				// Removing SQLite File
				if (serverSettings.SqlInstance != "Remote" || !serverSettings.DbType.Equals("sql"))
				{
					try
					{
						Galranex.MailServer.Data.Mailboxes.DropMailServerDataDb(serverSettings.ConnectionString, serverSettings.DbType.Equals("sql"));
					}
					catch (Exception dbEx)
					{
						// A database error is shown but does not stop the file and folder removal.
						MessageBox.Show(dbEx.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
					}
				}

				// Database files are removed both next to the service executable and in the data
				// directory, under both file extensions.
				DeleteFileIfExists(Path.GetDirectoryName(StringUtils.Unquote(GetImagePath())) + "/MailServerData.db");
				DeleteFileIfExists(Path.GetDirectoryName(StringUtils.Unquote(GetImagePath())) + "/MailServerData.s3db");
				DeleteFileIfExists(appDataDir + "MailServerData.db");
				DeleteFileIfExists(appDataDir + "MailServerData.s3db");
				DeleteFileIfExists(appDataDir + "Settings.xml");
				DeleteFileIfExists(appDataDir + "Settings-Backup.xml");
				DeleteFileIfExists(appDataDir + "Webhooks.xml");
				DeleteFileIfExists(appDataDir + "WebhookOptions.xml");

				// Removing the users folder
				IOUtils.WipeDirectory(serverSettings.UsersPath);

				// Removing the logs folder
				IOUtils.WipeDirectory(Path.GetDirectoryName(StringUtils.Unquote(GetImagePath())) + "/_logs/");
				IOUtils.WipeDirectory(serverSettings.LogPath);

				//Deleting shared mailboxes
				IOUtils.WipeDirectory(serverSettings.SharedPath);

				// Removing the outbox folder
				IOUtils.WipeDirectory(Path.GetDirectoryName(StringUtils.Unquote(GetImagePath())) + "/_outbox/");
				IOUtils.WipeDirectory(appDataDir + "_outbox/");
				IOUtils.WipeDirectory(serverSettings.OutboxPath);

				// Removing the Web folder
				IOUtils.WipeDirectory(serverSettings.WebPath);

				// Removing the Archive folder
				IOUtils.WipeDirectory(serverSettings.ArchivePath);

				AddToInstallLog("Data has been wiped");
			}
			catch (Exception e)
			{
				// The first exception ends the remaining wipes. It is logged and shown but not
				// rethrown, so the uninstall continues.
				AddToInstallLog("Error wiping users and settings: " + e.Message);
				MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
				// cannot go back
			}
		}

		/// <summary>
		/// Stops the service and waits for it to stop
		/// </summary>
		private void StopService()
		{
			try
			{
				ServiceController sc = new ServiceController(defaultServiceName);
				// Only a running service is stopped; the call then pauses 5000 ms before
				// returning.
				if (sc.Status == ServiceControllerStatus.Running)
				{
					AddToInstallLog("Stopping the service...");
					try
					{
						sc.Stop();
						System.Threading.Thread.Sleep(5000);
					}
					catch
					{
					}
				}
			}
			catch (Exception e)
			{
				// Errors such as a service that is not installed are logged and shown but not
				// rethrown.
				AddToInstallLog("Error stopping the service: " + e.Message);
				MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
				// cannot go back
			}
		}

		private void MoveFolder(string srcFolder, string dstFolder)
		{
			AddToInstallLog("Moving folder " + srcFolder + " to " + dstFolder);
			// Only the first character of each path is compared, ignoring case. Different drive
			// letters mean copy and then wipe the source; the same letter means Directory.Move,
			// which needs the destination gone first. Both paths must be non-empty, or reading
			// their first character throws.
			if (srcFolder.ToUpper().ToCharArray()[0] != dstFolder.ToUpper().ToCharArray()[0])
			{
				IOUtils.CopyDirectory(srcFolder, dstFolder);
				IOUtils.WipeDirectory(srcFolder);
			}
			else
			{
				// Moving a folder if has been detected to be much faster if source and destination letters are the same.
				if (Directory.Exists(dstFolder))
				{
					IOUtils.WipeDirectory(dstFolder);
				}
				Directory.Move(srcFolder, dstFolder);
			}
		}

		private string MakeBackupDirectoryName(string directoryName)
		{
			// Splits on '/', prefixes the last segment with "~" and rejoins every segment with a
			// trailing '/'. Example: "C:/Data/Web/" becomes "C:/Data/~Web/". A path with no
			// segments throws when the last element is read.
			directoryName = StringUtils.NormalizePath(directoryName, false);
			var dirs = directoryName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			int last = dirs.Length;

			dirs[last - 1] = "~" + dirs[last - 1];
			var result = new StringBuilder();
			foreach (var d in dirs)
			{
				result.Append(d + "/");
			}
			return result.ToString();
		}

		private void RegisterUninstall()
		{
			AddToInstallLog("Registering uninstall");
			try
			{
				// Sends the license and the executing assembly's version to the validation
				// service. Only an "OK" reply counts as success; any other reply or any exception
				// is only logged.
				var xmlServerSettings = new XmlServerSettings(true);

				var valSvc = new com.galranex.www.Validation();
				valSvc.Url = "https://validation.example/ValidationServer/Validation.asmx";
				var ver = "" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
				if (valSvc.SubmitUninstall(0, xmlServerSettings.License, ver) == "OK")
				{
					AddToInstallLog("Uninstall has been registered");
				}
				else
				{
					AddToInstallLog("Error registering uninstall");
				}
			}
			catch (Exception e)
			{
				AddToInstallLog("Error registering uninstall: " + e.Message);
			}
		}

		private void RegisterInstall()
		{
			AddToInstallLog("Registering install");
			try
			{
				// Same exchange as RegisterUninstall, but reports an install.
				var xmlServerSettings = new XmlServerSettings(true);

				var valSvc = new com.galranex.www.Validation();
				valSvc.Url = "https://validation.example/ValidationServer/Validation.asmx";
				var ver = "" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
				if (valSvc.SubmitInstall(0, xmlServerSettings.License, ver) == "OK")
				{
					AddToInstallLog("Install has been registered");
				}
				else
				{
					AddToInstallLog("Error registering install");
				}
			}
			catch (Exception e)
			{
				AddToInstallLog("Error registering install:" + e.Message);
			}
		}

		private void CreateDataDirectory()
		{
			// Creates the folder only when it is missing, so repeated calls are harmless.
			if (!Directory.Exists(appDataDir))
			{
				Directory.CreateDirectory(appDataDir);
				AddToInstallLog("Data directory " + appDataDir + " has been created");
			}
			AddToInstallLog("Data directory " + appDataDir + " has been created");
		}
		#region Overriden of Install methods

		/// <summary>
		/// After-install actions
		/// </summary>
		/// <param name="savedState"></param>
		protected override void OnAfterInstall(IDictionary savedState)
		{
			// The base handler runs first. Every later error is logged and shown but not rethrown,
			// so the install still completes when these steps fail.
			base.OnAfterInstall(savedState);

			try
			{
				AddToInstallLog("Starting AfterInstall");
				bool hasSQLiteDatabase = false;

				// Add service description
				AddServiceDescription(defaultServiceDescription);

				// Setting default server settings
				string programPath = Context.Parameters["INSTALLDIR"];
				IServerSettings serverSettings = new XmlServerSettings(true);
				string dbTempRootPath = programPath + "/_dbtmp/";

				// For a non-SQL database, an existing MailServerData.s3db in the program directory
				// marks an upgrade. Otherwise a new SQLite database is created in appDataDir,
				// using _dbtmp as a temporary root. Both connection strings are set to "Data
				// Source=" followed by appDataDir and "MailServerData.db", and SqlInstance is
				// cleared.
				if (!serverSettings.DbType.Equals("sql"))
				{
					hasSQLiteDatabase = File.Exists(programPath + "/MailServerData.s3db");
					if (!hasSQLiteDatabase)
					{
						bool fileExisted = false;
						Galranex.MailServer.Data.Mailboxes.CreateSQLiteDatabase(appDataDir, dbTempRootPath, ref fileExisted);
						serverSettings.ConnectionString = $"Data Source={appDataDir}MailServerData.db";
						serverSettings.SQLiteConnString = serverSettings.ConnectionString;
						serverSettings.SqlInstance = "";
					}
				}
				else
				{
					// A local SQL instance gets its database created through the existing
					// connection string; the "Remote" instance is skipped.
					if (serverSettings.SqlInstance != "Remote")
					{
						Galranex.MailServer.Data.Mailboxes.CreateMailServerDataDb(serverSettings.ConnectionString, appDataDir, dbTempRootPath, false);
					}
				}

				// A program path recorded by an earlier install is kept; it is filled in only when
				// empty.
				if (serverSettings.ProgramPath == "")
				{
					serverSettings.ProgramPath = programPath;
				}

				// Each path is read from the settings, created if missing and written back. The
				// outbox is always pointed at the data directory's _outbox folder.
				if (!hasSQLiteDatabase) // otherwise we are upgrading and there is a SQLite database
				{
					string s = serverSettings.UsersPath;
					if (!Directory.Exists(s))
					{
						Directory.CreateDirectory(s);
					}
					serverSettings.UsersPath = s;

					s = serverSettings.LogPath;
					if (!Directory.Exists(s))
					{
						Directory.CreateDirectory(s);
					}
					serverSettings.LogPath = s;

					s = serverSettings.SharedPath;
					if (!Directory.Exists(s))
					{
						Directory.CreateDirectory(s);
					}
					serverSettings.SharedPath = s;

					s = appDataDir + "_outbox/";
					serverSettings.OutboxPath = s;
					if (!Directory.Exists(s)) Directory.CreateDirectory(s);
				}

				// On a new install, folders left in the program directory are moved into the data
				// directory and the settings are repointed to them. On the same drive, MoveFolder
				// wipes any existing destination first.
				if (newInstall)
				{
					if (Directory.Exists(programPath + "/_users/"))
					{
						MoveFolder(programPath + "/_users/", appDataDir + "_users/");
						serverSettings.UsersPath = appDataDir + "_users/";
					}
					if (Directory.Exists(programPath + "/_logs/"))
					{
						MoveFolder(programPath + "/_logs/", appDataDir + "_logs/");
						serverSettings.LogPath = appDataDir + "_logs/";
					}
					if (Directory.Exists(programPath + "/_shared/"))
					{
						MoveFolder(programPath + "/_shared/", appDataDir + "_shared/");
						serverSettings.SharedPath = appDataDir + "_shared/";
					}
				}

				// Copying Web
				if (Directory.Exists(serverSettings.WebPath))
				{
					// The current web folder is moved aside to a "~"-prefixed sibling. If the
					// folder is still there afterwards, it is wiped before being recreated and
					// refilled.
					var newDir = MakeBackupDirectoryName(serverSettings.WebPath);
					MoveFolder(serverSettings.WebPath, newDir);
					if (Directory.Exists(serverSettings.WebPath))
					{
						IOUtils.WipeDirectory(serverSettings.WebPath);
					}

				}
				IOUtils.CreateDirectory(serverSettings.WebPath);
				// The source is INSTALLDIR with "_web/" appended directly, so INSTALLDIR is
				// expected to end in a separator.
				IOUtils.CopyDirectory(programPath + "_web/", serverSettings.WebPath);

				try
				{
					// RegisterInstall already catches its own errors; this catch keeps any
					// remaining one out of the install error dialog.
					RegisterInstall();
				}
				catch
				{
				}
			}
			catch (Exception e)
			{
				AddToInstallLog("Error in OnAfterInstall: " + e.Message);
				MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
			}
		}

		/// <summary>
		/// After-uninstall actions
		/// </summary>
		/// <param name="savedState"></param>
		protected override void OnAfterUninstall(IDictionary savedState)
		{
			base.OnAfterUninstall(savedState);
			// The uninstall is reported only when the user did not cancel it in OnBeforeUninstall.
			if (!cancelUninstall)
			{
				try
				{
					RegisterUninstall();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Overriden from installer (before install).
		/// Cancels the installation, if previous installation exists
		/// in a different directory
		/// </summary>
		/// <param name="savedState"></param>
		protected override void OnBeforeInstall(IDictionary savedState)
		{
			base.OnBeforeInstall(savedState);
			try
			{
				// The check runs only when a settings file exists. Both paths are normalized and
				// reduced to one trailing '/'. Example: "C:/Mail" and "C:/Mail/" both become
				// "C:/Mail/", compare equal ignoring case, and no prompt appears.
				if (File.Exists(XmlServerSettings.SettingsFileName))
				{
					IServerSettings serverSettings = new XmlServerSettings(true);
					string targetDirectory = StringUtils.NormalizePath(Context.Parameters["INSTALLDIR"], false);
					string programPath = StringUtils.NormalizePath(serverSettings.ProgramPath, false);
					char[] ch = { '/' };

					// When either path is empty, the install proceeds without a check.
					if (String.IsNullOrEmpty(targetDirectory) || String.IsNullOrEmpty(programPath)) return;

					programPath = programPath.TrimEnd(ch).Trim() + "/";
					AddToInstallLog("ProgramDir=" + programPath);
					targetDirectory = targetDirectory.TrimEnd(ch).Trim() + "/";
					AddToInstallLog("TargetDir=" + targetDirectory);

					// A bare "/" means no program path was recorded, so no comparison is made.
					if (programPath != "/")
					{
						if (string.Compare(programPath, targetDirectory, true) != 0)
						{
							if (MessageBox.Show("It appears, that you have a previous installation of Mail Server" +
												"\r\nin directory " + programPath
												+ ".\r\nIt is recommended that you install the server in the same directory." +
												"\r\nClick YES to cancel setup, and start it again, selecting the original setup directory," +
												"\r\nor NO to continue."
													, "Previous Installation Detected", MessageBoxButtons.YesNo, MessageBoxIcon.Information,
													MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
							{
								AddToInstallLog("Installation aborted (different directory)");
								// Answering Yes throws; the catch below shows the message and
								// rethrows it, so setup stops.
								throw new InstallException("Setup aborted");
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
				throw;
			}
		}

		private DateTime GetSupportExpires(string license)
		{
			try
			{
				// On error this returns DateTime.MaxValue, which is never earlier than now, so the
				// expiry dialog is skipped.
				return Security.GetSupportExpires(license);
			}
			catch (Exception e)
			{
				AddToInstallLog("Error when getting support expiry date: " + e.Message);
				return DateTime.MaxValue;
			}
		}


		/// <summary>
		/// Before-uninstall actions
		/// </summary>
		/// <param name="savedState"></param>
		protected override void OnBeforeUninstall(IDictionary savedState)
		{
			AddToInstallLog("Starting OnBeforeUninstall");
			IServerSettings serverSettings = new XmlServerSettings(true);
			var expDate = GetSupportExpires(serverSettings.License);
			// DateTime.MinValue is treated as having no expiry date, and no dialog is shown.
			if (expDate != DateTime.MinValue)
			{
				AddToInstallLog(string.Format("Support expires {0:MMM dd yyyy}", expDate));
				if (expDate < DateTime.Now)
				{
					AddToInstallLog("Displaying a dialog about support expiry");
					var result = MessageBox.Show(
						String.Format("Your support expired on {0:MMM dd yyyy}. You will be unable to install new versions until you extend your support.\r\nDo you still want to proceed?",
							expDate),
						"Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
						MessageBoxOptions.DefaultDesktopOnly);
					if (result == DialogResult.No)
					{
						AddToInstallLog("User aborted uninstall");
						// The flag is set before throwing so the child installers' BeforeUninstall
						// handlers throw too, and OnAfterUninstall skips reporting.
						cancelUninstall = true;
						throw new InstallException("Uninstall has been aborted.");
					}
					else
					{
						AddToInstallLog("User proceeded with uninstall");
					}
				}
			}

			base.OnBeforeUninstall(savedState);

			// The service is stopped before the data prompts, so any wipe runs against a stopped
			// service.
			StopService();


			// Both dialogs default to their second button. Data is wiped only after a No here
			// followed by a Yes on the warning; every other answer keeps the accounts and
			// settings.
			if (MessageBox.Show("Do you want to keep user accounts, including\r\ncurrent emails, and server settings?\r\nPlease select YES if you are upgrading to new version!!!",
				"Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
				MessageBoxOptions.DefaultDesktopOnly) == DialogResult.No)
			{
				if (MessageBox.Show("You are just about to wipe out all your mail server settings,\r\nincluding your licensing information.  Are you sure you want to proceed?", "Warning",
					MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2,
					MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
				{
					AddToInstallLog("User proceeded full uninstall");
					WipeUsersAndSettings();
				}
				else
				{
					AddToInstallLog("User proceeded with keeping accounts");
				}
			}
			else
			{
				AddToInstallLog("User proceeded with keeping accounts");
			}
		}
		#endregion
	}
}
