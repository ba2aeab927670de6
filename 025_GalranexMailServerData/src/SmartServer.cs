/*
 * Holds the outgoing relay settings stored in the SmartServer table under the 'Default' profile
 * and moves them between that row and the properties. LoadAsync copies the row into the properties
 * and UpdateAsync writes them back, each on its own connection closed in a finally block. The
 * stored password goes through EncDec.Decrypt on load and EncDec.Encrypt on save, so the Password
 * property holds the decrypted form.
 */
using Galranex.Internet;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace Galranex.MailServer.Data
{
	public class SmartServer : ISmartServer
	{
		private string connString;
		public string Host { get; set; } = "";
		public int Port { get; set; } = 25;
		public string UserName { get; set; } = "";
		public string Password { get; set; } = "";
		public bool AlwaysSmartServer { get; set; } = false;
		public bool HoverSmartServer { get; set; } = false;
		public string SmartServerDomains { get; set; } = "";

		public SmartServer(string connString)
		{
			this.connString = connString;
		}

		/// <summary>
		/// Leaves the connection string null. CreateSmartServerAsync fills it in before loading,
		/// and any other caller must do the same before LoadAsync or UpdateAsync.
		/// </summary>
		public SmartServer()
		{
		}

		public static async Task<SmartServer> CreateSmartServerAsync(string connString)
		{
			SmartServer smartServer = new SmartServer();
			smartServer.connString = connString;
			await smartServer.LoadAsync();
			return smartServer;
		}

		public async Task LoadAsync()
		{
			var conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();
			try
			{
				string cmdString = "SELECT Host,Port,UserName,Password,AlwaysSmartServer,HoverSmartServer,SmartServerDomains FROM SmartServer WHERE ProfileName='Default'";
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = cmdString;
					DbDataReader reader = await cmd.ExecuteReaderAsync();
					try
					{
						// With no 'Default' row the properties keep their current values, which
						// for a new instance are the initializer defaults such as port 25.
						if (await reader.ReadAsync())
						{
							Host = Convert.ToString(reader["Host"]).Trim();
							Port = Convert.ToInt32(reader["Port"]);
							UserName = Convert.ToString(reader["UserName"]).Trim();
							Password = EncDec.Decrypt(Convert.ToString(reader["Password"]).Trim());
							AlwaysSmartServer = Convert.ToBoolean(reader["AlwaysSmartServer"]);
							HoverSmartServer = Convert.ToBoolean(reader["HoverSmartServer"]);
							SmartServerDomains = Convert.ToString(reader["SmartServerDomains"]).Trim();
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

		public async Task UpdateAsync()
		{
			var conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();
			try
			{
				// No row is created here: if the 'Default' row is missing, the update matches
				// nothing and the values are not saved.
				string cmdString = "UPDATE SmartServer SET Host=@Host, Port=@Port, UserName=@UserName, Password=@Password, AlwaysSmartServer=@AlwaysSmartServer, HoverSmartServer=@HoverSmartServer, SmartServerDomains=@SmartServerDomains WHERE ProfileName='Default'";
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = cmdString;
					DbUtils.AddParameter(cmd, "@Host", this.Host);
					DbUtils.AddParameter(cmd, "@Port", this.Port);
					DbUtils.AddParameter(cmd, "@UserName", this.UserName);
					DbUtils.AddParameter(cmd, "@Password", EncDec.Encrypt(this.Password));
					DbUtils.AddParameter(cmd, "@AlwaysSmartServer", this.AlwaysSmartServer);
					DbUtils.AddParameter(cmd, "@HoverSmartServer", this.HoverSmartServer);
					DbUtils.AddParameter(cmd, "@SmartServerDomains", this.SmartServerDomains);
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
