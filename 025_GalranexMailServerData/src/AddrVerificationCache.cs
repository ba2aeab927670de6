/*
 * Caches verification results per address in the AddressValidationCache table, matched without
 * regard to case on the trimmed address, and gives each result its own absolute expiry.
 * GetVerificationResult reads without locking. UpdateRecord and CleanUp share one static lock, so
 * within this process an update-then-insert pair never interleaves with a count-then-delete pair.
 * Expired rows count as misses until CleanUp deletes them.
 */
using System;
using System.Data;
using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data
{
	// Results of sender address verification (table AddressValidationCache), kept until they expire
	public static class AddrVerificationCache
	{
		private static readonly object lockObj = new object();

		// The cached result, or NotVerified when the address is not cached or its result has expired
		public static VerificationResult GetVerificationResult(string connString, string address)
		{
			using (IDbConnection conn = DbUtils.CreateConnection(connString))
			{
				conn.Open();
				// LOWER on the column and ToLower on the input make the match case-insensitive;
				// only the first matching row is read.
				IDbCommand cmd = DbUtils.CreateCommand("SELECT Result,Expires FROM AddressValidationCache WHERE LOWER(Address)=@Address", conn);
				DbUtils.AddParameter(cmd, "@Address", address.Trim().ToLower());
				using (IDataReader reader = cmd.ExecuteReader())
				{
					// A row whose Expires equals now is still valid; the stored integer is cast to
					// the enum without a check that the value is defined.
					if (reader.Read() && Convert.ToDateTime(reader["Expires"]) >= DateTime.Now)
						return (VerificationResult)Convert.ToInt32(reader["Result"]);
				}
			}
			return VerificationResult.NotVerified;
		}

		public static void UpdateRecord(string connString, string address, VerificationResult result, DateTime expires)
		{
			lock (lockObj)
			{
				using (IDbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					IDbCommand cmd = DbUtils.CreateCommand("UPDATE AddressValidationCache SET Result=@Result,Expires=@Expires WHERE LOWER(Address)=@Address", conn);
					DbUtils.AddParameter(cmd, "@Result", (int)result);
					DbUtils.AddParameter(cmd, "@Expires", expires);
					DbUtils.AddParameter(cmd, "@Address", address.Trim().ToLower());
					// The update runs first; zero affected rows means the address is new, so it is
					// inserted, keeping its original case but trimmed.
					if (cmd.ExecuteNonQuery() == 0)
					{
						cmd = DbUtils.CreateCommand("INSERT INTO AddressValidationCache (Address,Result,Expires) VALUES (@Address,@Result,@Expires)", conn);
						DbUtils.AddParameter(cmd, "@Address", address.Trim());
						DbUtils.AddParameter(cmd, "@Result", (int)result);
						DbUtils.AddParameter(cmd, "@Expires", expires);
						cmd.ExecuteNonQuery();
					}
				}
			}
		}

		// Removes expired results; over 5000 records the table is emptied and -1 returned
		public static int CleanUp(string connString)
		{
			lock (lockObj)
			{
				using (IDbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					IDbCommand cmd = DbUtils.CreateCommand("SELECT Count(RecNo) FROM AddressValidationCache", conn);
					// A count of 5001 or more empties the whole table, unexpired rows included; at
					// exactly 5000 only expired rows are deleted.
					if (Convert.ToInt32(cmd.ExecuteScalar()) > 5000)
					{
						// TRUNCATE is used only on SQL Server; other providers get a DELETE with
						// no condition.
						cmd = DbUtils.CreateCommand(conn is System.Data.SqlClient.SqlConnection ? "TRUNCATE TABLE AddressValidationCache" : "DELETE FROM AddressValidationCache", conn);
						cmd.ExecuteNonQuery();
						return -1;
					}
					cmd = DbUtils.CreateCommand("DELETE FROM AddressValidationCache WHERE Expires<@Now", conn);
					DbUtils.AddParameter(cmd, "@Now", DateTime.Now);
					return cmd.ExecuteNonQuery();
				}
			}
		}
	}
}
