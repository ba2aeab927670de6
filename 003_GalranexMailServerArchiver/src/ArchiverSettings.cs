/*
 * Holds the archiver options in memory and moves them to and from the Archiver table row whose
 * ProfileName is 'Default'. Values are filled by the blocking string constructor, by the
 * CreateAsync factory, or by calling LoadAsync. An instance built with the parameterless
 * constructor keeps the defaults and an empty connection string. The password is stored encrypted
 * through Security and kept decrypted in memory.
 */
using System;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Db;
using System.Data.Common;
using System.Threading.Tasks;

namespace Galranex.MailServer.Archiver
{
	public class ArchiverSettings : IArchiverSettings
	{
		/// <summary>
		/// Set only by the string constructor or by CreateAsync; LoadAsync and SaveAsync each open
		/// their own connection from it.
		/// </summary>
		private string connString = "";

		public bool WriteToFiles { get; set; } = false;
		public bool UseLocalAccount { get; set; } = false;
		public string LocalAccount { get; set; } = "";
		public bool UseRemoteServer { get; set; } = false;
		public string ServerAddress { get; set; } = "";
		/// <summary>
		/// The defaults stay in effect when no Default row exists, because LoadAsync then assigns
		/// nothing.
		/// </summary>
		public int ServerPort { get; set; } = 25;
		/// <summary>
		/// Read by Archiver.SendToRemoteAccount: 1 and 2 select different login paths, and any
		/// other value uses a plain Login.
		/// </summary>
		public int SecurityType { get; set; } = 0;
		public string UserName { get; set; } = "";
		public string Password { get; set; } = "";
		public string MailFrom { get; set; } = "";
		public string RcptTo { get; set; } = "";

		public ArchiverSettings(string connString)
		{
			this.connString = connString;

			// Blocks on the async load; any failure surfaces from Task.Wait wrapped in an
			// AggregateException.
			LoadAsync().Wait();
		}

		public ArchiverSettings()
		{
		}

		/// <summary>
		/// Creates and loads archiver settings from the database
		/// </summary>
		/// <param name="connString">Database connection string</param>
		/// <returns>Loaded archiver settings</returns>
		public static async Task<ArchiverSettings> CreateAsync(string connString)
		{
			// Going through the parameterless constructor avoids the blocking Wait in the string
			// constructor.
			var archiverSettings = new ArchiverSettings();
			archiverSettings.connString = connString;
			await archiverSettings.LoadAsync();
			return archiverSettings;
		}

		/// <summary>
		/// Loads archiver settings from the database
		/// </summary>
		/// <returns>Task for async execution</returns>
		public async Task LoadAsync()
		{
			// The connection is opened before the try block, so an OpenAsync failure propagates
			// without reaching the finally that closes it.
			DbConnection conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();

			try
			{
				string cmdString = "SELECT WriteToFiles,UseLocalAccount,LocalAccount," +
					"UseRemoteServer,ServerAddress,ServerPort,SecurityType,UserName,Password,MailFrom,RcptTo" +
					" FROM Archiver WHERE ProfileName='Default'";
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = cmdString;
					var reader = await cmd.ExecuteReaderAsync();
					try
					{
						// Only the first row is read; when no row matches, every property keeps
						// its current value.
						if (await reader.ReadAsync())
						{
							WriteToFiles = Convert.ToBoolean(reader["WriteToFiles"]);
							UseLocalAccount = Convert.ToBoolean(reader["UseLocalAccount"]);
							// Trailing and leading spaces stored in the text columns are removed
							// on load.
							LocalAccount = Convert.ToString(reader["LocalAccount"]).Trim();
							UseRemoteServer = Convert.ToBoolean(reader["UseRemoteServer"]);
							ServerAddress = Convert.ToString(reader["ServerAddress"]).Trim();
							ServerPort = Convert.ToInt32(reader["ServerPort"]);
							SecurityType = Convert.ToInt32(reader["SecurityType"]);
							UserName = Convert.ToString(reader["UserName"]).Trim();
							// The stored value is decrypted here, and SaveAsync encrypts it again,
							// so the property always holds the plain text.
							Password = Security.Decrypt(Convert.ToString(reader["Password"]).Trim());
							MailFrom = Convert.ToString(reader["MailFrom"]).Trim();
							RcptTo = Convert.ToString(reader["RcptTo"]).Trim();
						}
					}
					finally
					{
						reader.Close();
					}
				}
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Saves archiver settings to the database
		/// </summary>
		/// <returns>Task for async execution</returns>
		public async Task SaveAsync()
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();

			try
			{
				// Updates only an existing Default row; if none exists, no rows change and nothing
				// is inserted.
				string cmdString = "UPDATE Archiver " +
					"SET WriteToFiles=@WriteToFiles," +
					"UseLocalAccount=@UseLocalAccount," +
					"LocalAccount=@LocalAccount," +
					"UseRemoteServer=@UseRemoteServer," +
					"ServerAddress=@ServerAddress," +
					"ServerPort=@ServerPort," +
					"SecurityType=@SecurityType," +
					"UserName=@UserName," +
					"Password=@Password," +
					"MailFrom=@MailFrom," +
					"RcptTo=@RcptTo" +
					" WHERE ProfileName='Default'";

				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = cmdString;
					DbUtils.AddParameter(cmd, "@WriteToFiles", WriteToFiles);
					DbUtils.AddParameter(cmd, "@UseLocalAccount", UseLocalAccount);
					DbUtils.AddParameter(cmd, "@LocalAccount", LocalAccount);
					DbUtils.AddParameter(cmd, "@UseRemoteServer", UseRemoteServer);
					DbUtils.AddParameter(cmd, "@ServerAddress", ServerAddress);
					DbUtils.AddParameter(cmd, "@ServerPort", ServerPort);
					DbUtils.AddParameter(cmd, "@SecurityType", SecurityType);
					DbUtils.AddParameter(cmd, "@UserName", UserName);
					// Encrypted to match the Decrypt call in LoadAsync.
					DbUtils.AddParameter(cmd, "@Password", Security.Encrypt(Password));
					DbUtils.AddParameter(cmd, "@MailFrom", MailFrom);
					DbUtils.AddParameter(cmd, "@RcptTo", RcptTo);

					await cmd.ExecuteNonQueryAsync();
				}
			}
			finally
			{
				conn.Close();
			}
		}
	}
}
