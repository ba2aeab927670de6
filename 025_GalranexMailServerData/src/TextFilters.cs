/*
 * Holds the server-wide text filter settings and moves them between memory and the TextFilters row
 * whose ProfileName is 'Default'. LoadAsync reads that row into the properties, and UpdateAsync
 * writes the properties back through a parameterised UPDATE. Each method opens its own connection
 * from the given string and closes it in a finally block, so only the properties carry state
 * between calls. If the row is missing, LoadAsync keeps the current values and UpdateAsync changes
 * nothing.
 */
using System;
using System.Threading.Tasks;
using System.Data.Common;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;

namespace Galranex.MailServer.Data
{
	public class TextFilters : ITextFilters
	{
		/// <summary>
		/// Defaults to true, so filtering stays off unless a loaded row says otherwise.
		/// </summary>
		public bool Disabled { get; set; } = true;

		public bool CaseSensitive { get; set; } = false;

		public bool ScanMessageBodies { get; set; } = false;

		public bool NoBlankSubjects { get; set; } = false;

		public string Data { get; set; } = String.Empty;

		public async Task LoadAsync(string connString)
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();
			try
			{
				string cmdString = "SELECT Disabled,CaseSensitive,ScanMessageBodies,NoBlankSubjects,Data FROM TextFilters WHERE ProfileName='Default'";
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = cmdString;
					DbDataReader reader = await cmd.ExecuteReaderAsync();
					try
					{
						// Only the first row is read; with no row, every property keeps its prior
						// value.
						if (await reader.ReadAsync())
						{
							Disabled = Convert.ToBoolean(reader["Disabled"]);
							CaseSensitive = Convert.ToBoolean(reader["CaseSensitive"]);
							ScanMessageBodies = Convert.ToBoolean(reader["ScanMessageBodies"]);
							NoBlankSubjects = Convert.ToBoolean(reader["NoBlankSubjects"]);
							// Trim removes leading and trailing whitespace, so Data after a load
							// can differ from the exact text UpdateAsync stored.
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
				string cmdString =
					"UPDATE TextFilters SET Disabled=@Disabled,CaseSensitive=@CaseSensitive,ScanMessageBodies=@ScanMessageBodies,NoBlankSubjects=@NoBlankSubjects,Data=@Data WHERE ProfileName='Default'";
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = cmdString;
					DbUtils.AddParameter(cmd, "@Disabled", Disabled);
					DbUtils.AddParameter(cmd, "@CaseSensitive", CaseSensitive);
					DbUtils.AddParameter(cmd, "@ScanMessageBodies", ScanMessageBodies);
					DbUtils.AddParameter(cmd, "@NoBlankSubjects", NoBlankSubjects);
					DbUtils.AddParameter(cmd, "@Data", Data);
					// The affected-row count is not checked, so an update that matches no row
					// finishes without an error.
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
