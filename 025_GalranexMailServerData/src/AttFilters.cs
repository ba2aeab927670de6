/*
 * Keeps the global attachment-filter settings and moves them to and from the 'Default' row of the
 * AttFilters table. LoadAsync overwrites the properties only when that row exists and otherwise
 * leaves the current values, at first the defaults below. UpdateAsync writes all five properties
 * back but inserts nothing, so changes are stored only when the row already exists.
 */
using System;
using System.Threading.Tasks;
using System.Data.Common;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.Data
{
	// Global attachment filters (table AttFilters, ProfileName='Default')
	public class AttFilters : IAttFilters
	{
		public bool Disabled { get; set; } = true;

		public int Action { get; set; } = 0;

		public string AttRemovedText { get; set; } = "Attachment {0} has been removed by GalraNex Mail Server";

		public bool IncomingOnly { get; set; } = false;

		public string Data { get; set; } = String.Empty;

		public async Task LoadAsync(string connString)
		{
			// Closed in finally whether the read succeeds or throws.
			DbConnection conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();
			try
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "SELECT Disabled,Action,AttRemovedText,IncomingOnly,Data FROM AttFilters WHERE ProfileName='Default'";
					DbDataReader reader = await cmd.ExecuteReaderAsync();
					try
					{
						if (await reader.ReadAsync())
						{
							Disabled = Convert.ToBoolean(reader["Disabled"]);
							Action = Convert.ToInt32(reader["Action"]);
							// Text columns are trimmed on load, so leading or trailing spaces
							// saved by UpdateAsync are gone after a reload.
							AttRemovedText = Convert.ToString(reader["AttRemovedText"]).Trim();
							IncomingOnly = Convert.ToBoolean(reader["IncomingOnly"]);
							Data = Convert.ToString(reader["Data"]).Trim();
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

		public async Task UpdateAsync(string connString)
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();
			try
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					// Matches only ProfileName='Default', the same row LoadAsync reads.
					cmd.CommandText = "UPDATE AttFilters SET Disabled=@Disabled,Action=@Action,AttRemovedText=@AttRemovedText,IncomingOnly=@IncomingOnly,Data=@Data WHERE ProfileName='Default'";
					DbUtils.AddParameter(cmd, "@Disabled", Disabled);
					DbUtils.AddParameter(cmd, "@Action", Action);
					DbUtils.AddParameter(cmd, "@AttRemovedText", AttRemovedText);
					DbUtils.AddParameter(cmd, "@IncomingOnly", IncomingOnly);
					DbUtils.AddParameter(cmd, "@Data", Data);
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
