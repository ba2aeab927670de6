/*
 * Loads and saves the single 'Default' row of address-verification settings. GetRecordAsync starts
 * from the property defaults and overwrites them only when the row exists, so a missing row yields
 * a record of defaults with RecNo -1; GetRecord blocks on the same read. UpdateRecordAsync writes
 * every setting except RecNo and inserts the row when no update matched, so saving also works on
 * an empty table.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using Galranex.MailServer.Db;
using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.Data
{
	// Address verification settings (table AddressValidationSettings, ProfileName='Default')
	public class AddrVerificationRec : IAddrVerificationRec
	{
		/// <summary>
		/// Stays -1 when no settings row was read.
		/// </summary>
		public int RecNo { get; set; } = -1;
		public bool Enable { get; set; } = false;
		public bool ValidateWithServer { get; set; } = false;
		public bool BlankIsOk { get; set; } = true;
		public bool CacheResults { get; set; } = true;
		public double CacheExpiry { get; set; } = 7;
		public bool OnErrorValid { get; set; } = true;

		public static async Task<AddrVerificationRec> GetRecordAsync(string connString)
		{
			AddrVerificationRec rec = new AddrVerificationRec();
			// The connection is closed in finally, so it is released even when the query or a
			// conversion throws.
			DbConnection conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();
			try
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "SELECT RecNo,Enable,ValidateWithServer,BlankIsOk,CacheResults,CacheExpiry,OnErrorValid FROM AddressValidationSettings WHERE ProfileName='Default'";
					DbDataReader reader = await cmd.ExecuteReaderAsync();
					try
					{
						if (await reader.ReadAsync())
						{
							// Convert.To* maps the provider's column types onto the property
							// types; a DBNull in any column makes the conversion throw.
							rec.RecNo = Convert.ToInt32(reader["RecNo"]);
							rec.Enable = Convert.ToBoolean(reader["Enable"]);
							rec.ValidateWithServer = Convert.ToBoolean(reader["ValidateWithServer"]);
							rec.BlankIsOk = Convert.ToBoolean(reader["BlankIsOk"]);
							rec.CacheResults = Convert.ToBoolean(reader["CacheResults"]);
							rec.CacheExpiry = Convert.ToDouble(reader["CacheExpiry"]);
							rec.OnErrorValid = Convert.ToBoolean(reader["OnErrorValid"]);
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
			return rec;
		}

		public static AddrVerificationRec GetRecord(string connString)
		{
			// Blocks the calling thread until the asynchronous read completes; a failure surfaces
			// wrapped in an AggregateException.
			return GetRecordAsync(connString).Result;
		}

		public static async Task UpdateRecordAsync(string connString, AddrVerificationRec rec)
		{
			DbConnection conn = DbUtils.CreateConnection(connString);
			await conn.OpenAsync();
			try
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "UPDATE AddressValidationSettings SET Enable=@Enable,ValidateWithServer=@ValidateWithServer,BlankIsOk=@BlankIsOk,CacheResults=@CacheResults,CacheExpiry=@CacheExpiry,OnErrorValid=@OnErrorValid WHERE ProfileName='Default'";
					DbUtils.AddParameter(cmd, "@Enable", rec.Enable);
					DbUtils.AddParameter(cmd, "@ValidateWithServer", rec.ValidateWithServer);
					DbUtils.AddParameter(cmd, "@BlankIsOk", rec.BlankIsOk);
					DbUtils.AddParameter(cmd, "@CacheResults", rec.CacheResults);
					DbUtils.AddParameter(cmd, "@CacheExpiry", rec.CacheExpiry);
					DbUtils.AddParameter(cmd, "@OnErrorValid", rec.OnErrorValid);
					// Zero updated rows means no 'Default' row exists yet; the insert reuses the
					// same command and its parameters, and only the text changes.
					if (await cmd.ExecuteNonQueryAsync() == 0)
					{
						cmd.CommandText = "INSERT INTO AddressValidationSettings (ProfileName,Enable,ValidateWithServer,BlankIsOk,CacheResults,CacheExpiry,OnErrorValid) VALUES ('Default',@Enable,@ValidateWithServer,@BlankIsOk,@CacheResults,@CacheExpiry,@OnErrorValid)";
						await cmd.ExecuteNonQueryAsync();
					}
				}
			}
			finally
			{
				conn.Close();
			}
		}
	}
}
