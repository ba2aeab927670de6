/*
 * Copies each message passed to ArchiveMessage to up to three places, each switched on by an
 * ArchiverSettings flag: a per-day folder of .eml files with an XML index, a local user's Inbox in
 * the server's mailbox store, and a remote SMTP server. The paths run in that order, and each
 * wraps its main work in a try block that logs the exception message rather than rethrowing it.
 * Storage paths and the connection string come from the XmlServerSettings created with the object,
 * and all progress goes through AddToLog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Galranex.MailServer.Data;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Settings;
using Galranex.Internet;
using Galranex.MailServer.Interfaces;
using System.Data;

namespace Galranex.MailServer.Archiver
{
	public delegate void AddToArchiverLogDelegate(string msg);

	public class Archiver
	{
		public AddToArchiverLogDelegate OnAddToArchiverLog { get; set; } = null;

		private ArchiverSettings archiverSettings = null;
		private XmlServerSettings serverSettings = new XmlServerSettings(true);

		public Archiver(ArchiverSettings archiverSettings, AddToArchiverLogDelegate addToArchiverLog)
		{
			this.archiverSettings = archiverSettings;
			OnAddToArchiverLog = addToArchiverLog;
		}

		/// <summary>
		/// The three flags are independent, so any mix of destinations can run; with all of them
		/// false nothing is archived or logged.
		/// </summary>
		public void ArchiveMessage(string ipAddress, string mailFrom, List<string> rcptTo, StringBuilder msgData)
		{
			if (archiverSettings.WriteToFiles)
				ArchiveToFiles(ipAddress, mailFrom, rcptTo, msgData);
			if (archiverSettings.UseLocalAccount)
				SendToLocalAccount(msgData.ToString());
			if (archiverSettings.UseRemoteServer)
				SendToRemoteAccount(msgData.ToString());
		}

		private void SendToRemoteAccount(string data)
		{
			AddToLog("Archiving at remote server " + archiverSettings.ServerAddress);
			try
			{
				var sqlServerSettings = SqlServerOptions.Create(serverSettings.ConnectionString);
				SmtpClient smtpClient = new SmtpClient
				{
					Host = archiverSettings.ServerAddress,
					Port = archiverSettings.ServerPort,
					LocalHost = sqlServerSettings.LocalHost,
					Auth = new AuthInfo(archiverSettings.UserName, archiverSettings.Password)
				};

				// SecurityType 1 sets HonorStartTls and then logs in, 2 uses LoginWithTls, and any
				// other value logs in with neither.
				if (archiverSettings.SecurityType == 1)
				{
					smtpClient.HonorStartTls = true;
					smtpClient.Login();
				}
				else if (archiverSettings.SecurityType == 2)
				{
					smtpClient.LoginWithTls();
				}
				else
				{
					smtpClient.Login();
				}

				// Logout sits in finally so the session is closed even when Send throws; that
				// exception still reaches the outer catch, and the success line is skipped.
				try
				{
					smtpClient.Send(archiverSettings.MailFrom, archiverSettings.RcptTo, data);
				}
				finally
				{
					smtpClient.Logout();
				}
				AddToLog("Remote archiving was successful.");
			}
			catch (Exception ex)
			{
				AddToLog("Error archiving to remote server: " + ex.Message);
			}
		}

		private string MakeUserInboxName(string userName, string domainGroup)
		{
			// For example, UsersPath "/u", group "g" and user "bob" give "/u/g/bob/Inbox/".
			return MakeGroupFolderName(domainGroup) + userName + "/Inbox/";
		}

		private string MakeGroupFolderName(string domainGroup)
		{
			return serverSettings.UsersPath + "/" + domainGroup + "/";
		}

		private void SendToLocalAccount(string data)
		{
			AddToLog("Archiving at local account " + archiverSettings.LocalAccount);
			try
			{
				string userName = "";
				string domainGroup = "";
				int recNo = -1;
				// The lookup fills the three locals by ref; recNo is not read afterwards.
				Users.GetUserNameDomainGroupAndRecNo(serverSettings.ConnectionString, archiverSettings.LocalAccount, ref userName, ref domainGroup, ref recNo);

				string uidl = StringUtils.GenerateUid();
				string userInboxName = MakeUserInboxName(userName, domainGroup);
				Mailboxes.PutToMailbox(serverSettings.ConnectionString, userInboxName, uidl, DateTime.Now, data, false);
				AddToLog("Local archiving was successful.");
			}
			catch (Exception ex)
			{
				AddToLog("Error archiving to local account: " + ex.Message);
			}
		}
		private void ArchiveToFiles(string ipAddress, string mailFrom, List<string> rcptTo, StringBuilder msgData)
		{
			AddToLog("Archiving to files.");

			var sqlServerSettings = SqlServerOptions.Create(serverSettings.ConnectionString);
			
			try
			{
				// The "N" format gives 32 hex digits with no hyphens; the same value ties the
				// index row to its .eml file name.
				string uidl = Guid.NewGuid().ToString("N");
				// Today picks the day folder, while the row's DateTime column stores Now,
				// including the time.
				DateTime dateTime = DateTime.Today;

				string data = msgData.ToString();

				//Put record into the index DataTable:
				var dataTable = GetDataTable();
				string dataTableFileName = MakeDataTableFileName(dateTime);
				// Loading the existing index lets rows build up over the day, because the whole
				// table is rewritten on each call.
				if (File.Exists(dataTableFileName))
					dataTable.ReadXml(dataTableFileName);

				DataRow row = dataTable.NewRow();
				row["DateTime"] = DateTime.Now;
				row["IPAddress"] = ipAddress;
				row["MailFrom"] = mailFrom;
				row["RcptTo"] = String.Join(",", rcptTo.ToArray());
				row["Headers"] = StringUtils.GetHeaders(data);
				// Size counts the string's characters, not encoded bytes.
				row["Size"] = data.Length;
				row["Uidl"] = uidl;

				dataTable.Rows.Add(row);
				// The index is saved before the .eml file, so if the file write fails, a row with
				// this Uidl is left with no matching file.
				dataTable.WriteXml(dataTableFileName);

				//Create .eml file:
				string dataFileName = MakeDataFolderName(dateTime) + uidl + ".eml";
				using (StreamWriter sw = new StreamWriter(dataFileName))
				{
					sw.Write(data);
				}
			}
			catch (Exception ex)
			{
				AddToLog("Error archiving to files: " + ex.Message);
			}
		}

		/// <summary>
		/// These column names and types must match the row assignments and any Index.xml already on
		/// disk that ReadXml loads into this table.
		/// </summary>
		private DataTable GetDataTable()
		{
			DataTable dataTable = new DataTable("Archive");
			dataTable.Columns.Add("DateTime", typeof(DateTime));
			dataTable.Columns.Add("IPAddress", typeof(string));
			dataTable.Columns.Add("MailFrom", typeof(string));
			dataTable.Columns.Add("RcptTo", typeof(string));
			dataTable.Columns.Add("Headers", typeof(string));
			dataTable.Columns.Add("Size", typeof(int));
			dataTable.Columns.Add("Uidl", typeof(string));

			return dataTable;
		}

		private string MakeDataTableFileName(DateTime dateTime)
		{
			return MakeDataFolderName(dateTime) + "Index.xml";
		}

		private string MakeDataFolderName(DateTime dateTime)
		{
			string folderName = serverSettings.ArchivePath + "/" +
				dateTime.ToString("yyyy-MM-dd") + "/";
			// The folder is created on demand, so merely building the index file name also creates
			// that day's folder.
			if (!Directory.Exists(folderName))
			{
				Directory.CreateDirectory(folderName);
			}
			return folderName;
		}

		private void AddToLog(string str)
		{
			// With no delegate set, messages are silently dropped.
			OnAddToArchiverLog?.Invoke("Archiver: " + str);
		}
	}
}
