/*
 * Records, per user and sender address, until when the autoresponder stays silent toward that
 * address. A caller reads ExpiresDateTime, and after answering calls RegisterSend with the new
 * expiry. Reset prunes the table. Addresses are trimmed and lower-cased on both sides of each
 * lookup, so addresses that differ only in case hit the same row.
 */
using System;
using System.Data;
using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data
{
	// When a user's autoresponder may answer an address again (table AutoresponderCache)
	public static class AutoresponderCache
	{
		/// <summary>
		/// Serializes RegisterSend and Reset within this process, so neither the update-then-insert
		/// pair nor the count-then-delete pair is interleaved with another call.
		/// </summary>
		private static readonly object lockObj = new object();

		// The time until which no new autoresponse goes to the address; DateTime.MinValue when none was sent
		public static DateTime ExpiresDateTime(string connString, int userRecNo, string email)
		{
			using (IDbConnection conn = DbUtils.CreateConnection(connString))
			{
				conn.Open();
				IDbCommand cmd = DbUtils.CreateCommand("SELECT Expires FROM AutoresponderCache WHERE UserRecNo=@UserRecNo AND LOWER(Email)=@Email", conn);
				DbUtils.AddParameter(cmd, "@UserRecNo", userRecNo);
				DbUtils.AddParameter(cmd, "@Email", email.Trim().ToLower());
				object val = cmd.ExecuteScalar();
				// No row, or a NULL Expires, yields DateTime.MinValue, and every current time is
				// later than that.
				if (val == null || val == DBNull.Value)
					return DateTime.MinValue;
				return Convert.ToDateTime(val);
			}
		}

		public static void RegisterSend(string connString, int userRecNo, string email, DateTime expires)
		{
			lock (lockObj)
			{
				using (IDbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					IDbCommand cmd = DbUtils.CreateCommand("UPDATE AutoresponderCache SET Expires=@Expires WHERE UserRecNo=@UserRecNo AND LOWER(Email)=@Email", conn);
					DbUtils.AddParameter(cmd, "@Expires", expires);
					DbUtils.AddParameter(cmd, "@UserRecNo", userRecNo);
					DbUtils.AddParameter(cmd, "@Email", email.Trim().ToLower());
					// Zero updated rows means the address has no row yet, so one is inserted. The
					// email there keeps its case, because lookups lower the column anyway.
					if (cmd.ExecuteNonQuery() == 0)
					{
						cmd = DbUtils.CreateCommand("INSERT INTO AutoresponderCache (UserRecNo,Email,Expires) VALUES (@UserRecNo,@Email,@Expires)", conn);
						DbUtils.AddParameter(cmd, "@UserRecNo", userRecNo);
						DbUtils.AddParameter(cmd, "@Email", email.Trim());
						DbUtils.AddParameter(cmd, "@Expires", expires);
						cmd.ExecuteNonQuery();
					}
				}
			}
		}

		// Removes expired records; over 5000 records the table is emptied and -1 returned
		public static int Reset(string connString)
		{
			lock (lockObj)
			{
				using (IDbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					IDbCommand cmd = DbUtils.CreateCommand("SELECT Count(RecNo) FROM AutoresponderCache", conn);
					// For example, with 5001 rows the whole table is cleared and -1 comes back
					// instead of a row count.
					if (Convert.ToInt32(cmd.ExecuteScalar()) > 5000)
					{
						// TRUNCATE is used only on a SqlClient connection; other providers get a
						// plain DELETE.
						cmd = DbUtils.CreateCommand(conn is System.Data.SqlClient.SqlConnection ? "TRUNCATE TABLE AutoresponderCache" : "DELETE FROM AutoresponderCache", conn);
						cmd.ExecuteNonQuery();
						return -1;
					}
					cmd = DbUtils.CreateCommand("DELETE FROM AutoresponderCache WHERE Expires<@Now", conn);
					DbUtils.AddParameter(cmd, "@Now", DateTime.Now);
					return cmd.ExecuteNonQuery();
				}
			}
		}
	}
}
