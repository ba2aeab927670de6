/*
 * Backs up a mail server installation into one zip archive, and only when its settings name SQLite
 * as the database type. ProcessBackup stops the mail and web Windows services and records in two
 * static flags which ones it actually stopped. It then zips the application data folder and the
 * users, web, shared and archive folders, and restarts only the services it stopped. On any
 * exception it prints the message and still attempts that restart.
 */
using Galranex.MailServer.Settings;
using System;
using System.IO;
using System.IO.Compression;
using System.ServiceProcess;

namespace ConsoleBackup
{
	public static class BackupHandler
	{
		private static readonly XmlServerSettings serverSettings = new XmlServerSettings(true);
		private static readonly ServiceController mailServiceController = new ServiceController("GalraNexMailServerNet", ".");
		// This is our service name
		private static readonly ServiceController webServiceController = new ServiceController("GalraNexMailServerWeb", ".");
		// This is our service name
		private static readonly int waitMilliseconds = 20000;
		/// <summary>
		/// True only when this run stopped the service, so StartServices never starts a service
		/// that was already stopped beforehand.
		/// </summary>
		private static bool mailServiceStoppedHere = false;
		private static bool webServiceStoppedHere = false;

		private static void StopServices()
		{
			mailServiceStoppedHere = StopService(mailServiceController, "Mail");
			webServiceStoppedHere = StopService(webServiceController, "Web");
		}

		private static void StartServices()
		{
			if (mailServiceStoppedHere)
				StartService(mailServiceController, "Mail");
			else
				Console.WriteLine("Mail service will be not restarted, because it was already stopped");

			if (webServiceStoppedHere)
				StartService(webServiceController, "Web");
			else
				Console.WriteLine("Web service will be not restarted, because it was already stopped");
		}

		/// <summary>
		/// Returns true only when it issued the stop; any other state, including pending ones, is
		/// reported as already stopped.
		/// </summary>
		private static bool StopService(ServiceController serviceController, string serviceName)
		{
			if (serviceController.Status == ServiceControllerStatus.Running)
			{
				Console.WriteLine("Stopping " + serviceName + " service");

				serviceController.Stop();

				var milliseconds = waitMilliseconds;
				// Polls once per second, so the 20000 ms budget allows about 20 refreshes before
				// it throws.
				while (milliseconds > 0 && serviceController.Status != ServiceControllerStatus.Stopped)
				{
					System.Threading.Thread.Sleep(1000);
					milliseconds -= 1000;
					serviceController.Refresh();
				}
				if (milliseconds <= 0)
					throw new Exception("Error stopping " + serviceName + " service.");

				Console.WriteLine(serviceName + " service has been stopped");
				return true;
			}
			else
			{
				Console.WriteLine(serviceName + " service is already stopped");
				return false;
			}
		}

		private static void StartService(ServiceController serviceController, string serviceName)
		{
			if (serviceController.Status == ServiceControllerStatus.Stopped)
			{
				Console.WriteLine("Starting " + serviceName + " service");

				serviceController.Start();

				var milliseconds = waitMilliseconds;
				while (milliseconds > 0 && serviceController.Status != ServiceControllerStatus.Running)
				{
					System.Threading.Thread.Sleep(1000);
					milliseconds -= 1000;
					serviceController.Refresh();
				}
				if (milliseconds <= 0)
					throw new Exception("Error starting " + serviceName + " service.");

				Console.WriteLine(serviceName + " service has been started");
			}
		}

		private static void AddFileToZip(ZipArchive zipArchive, string folderName, string fileName, string prefix)
		{
			FileInfo fileInfo = new FileInfo(Path.Combine(folderName, fileName));
			// Only the file's own name is kept, so with prefix "_users/box" the file a.eml becomes
			// entry "_users/box/a.eml"; an empty prefix puts it at the archive root.
			string entryName = fileInfo.Name;
			if (prefix != "")
			{
				entryName = prefix + "/" + entryName;
			}
			ZipFileExtensions.CreateEntryFromFile(zipArchive, fileInfo.FullName, entryName);
		}

		private static string TrimSlash(string str)
		{
			// Strips trailing forward slashes only, so "D:/mail//" becomes "D:/mail"; backslashes
			// are left untouched.
			while (str.EndsWith("/"))
				str = str.Remove(str.Length - 1, 1);

			return str;
		}

		private static void AddFolderToZip(ZipArchive zipArchive, string folderName, string prefix, bool recursive)
		{
			if (Directory.Exists(folderName))
			{
				string[] fileNames = Directory.GetFiles(folderName);

				if (recursive)
				{
					string[] folders = Directory.GetDirectories(folderName);
					foreach (string childFolder in folders)
					{
						string innerPath = Path.GetFileName(childFolder);
						// A child prefix is the parent prefix plus the folder name, e.g. "_users"
						// and "box" give "_users/box"; subfolders are written before this folder's
						// own files.
						string subfolder = prefix + "/" + innerPath;

						Console.WriteLine("Adding folder " + subfolder);

						AddFolderToZip(zipArchive, childFolder, subfolder, true);
					}
				}

				for (int i = 0; i < fileNames.Length; i++)
				{
					string fileName = fileNames[i];
					AddFileToZip(zipArchive, folderName, fileName, prefix);
				}
			}
		}

		public static void DoBackup(string zipFileName)
		{
			// ZipFile.Open in Create mode fails on an existing file, so any earlier archive at
			// this path is removed first.
			if (File.Exists(zipFileName))
			{
				File.Delete(zipFileName);
			}

			using (ZipArchive zipArchive = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
			{
				string appDataDir = XmlServerSettings.AppDataDir;
				// Application data files go to the archive root without subfolders; each data path
				// then gets its own prefix so equal file names from different folders do not
				// clash.
				AddFolderToZip(zipArchive, appDataDir, "", false);
				AddFolderToZip(zipArchive, TrimSlash(serverSettings.UsersPath), "_users", true);
				AddFolderToZip(zipArchive, TrimSlash(serverSettings.WebPath), "_web", true);
				AddFolderToZip(zipArchive, TrimSlash(serverSettings.SharedPath), "_shared", true);
				AddFolderToZip(zipArchive, TrimSlash(serverSettings.ArchivePath), "_archive", true);

				Console.WriteLine("Writing zip file...");
			}

			Console.WriteLine("Backup file has been created at " + zipFileName);
		}

		private static string MakeFileName(string folderName)
		{
			// A local timestamp to the second keeps names distinct across runs; two runs in the
			// same second target one file, and DoBackup deletes the older one.
			return Path.Combine(folderName, string.Format("MSBackup-{0:yyyy-MM-dd-HH-mm-ss}.zip", DateTime.Now));
		}

		public static void ProcessBackup(string folderName)
		{
			try
			{
				// Case-insensitive check made before any service is touched, so other database
				// engines leave the services running.
				if (string.Compare(serverSettings.DbType, "sqlite", true) != 0)
				{
					Console.WriteLine("Sorry, this utility works only with SQLite database engine installations");
					return;
				}


				StopServices();

				if (!Directory.Exists(folderName))
				{
					Directory.CreateDirectory(folderName);
				}

				DoBackup(MakeFileName(folderName));

				StartServices();

				Console.WriteLine("Backup was successful");
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: " + ex.Message);
				try
				{
					StartServices();
				}
				catch (Exception startEx)
				{
					Console.WriteLine("Error: " + startEx.Message);
				}
			}
		}
	}
}
