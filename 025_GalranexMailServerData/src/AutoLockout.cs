/*
 * Counts failed attempts per IP address in AutoLockout and turns enough recent ones into a timed
 * entry in LockedOut. RegisterError records an attempt and counts those within the grace period;
 * at the threshold it clears that address's attempts and calls Lockout. IsLockedOut then reports
 * true until the expiry passes. Every writer takes one static lock, which RegisterError still
 * holds when it calls Lockout; C# locks are re-entrant, so the nested lock does not block.
 */
using System;
using System.Data;
using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data
{
	// Lockout manager: failed attempts per address (AutoLockout) and addresses locked out until a time (LockedOut)
	public static class AutoLockout
	{
		private static readonly object lockObj = new object();

		public static void Lockout(string connString, string ipAddress, DateTime expires)
		{
			lock (lockObj)
			{
				using (IDbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					// An existing row gets the new expiry even when it is earlier than the current
					// one; zero updated rows means the address is inserted.
					IDbCommand cmd = DbUtils.CreateCommand("UPDATE LockedOut SET Expires=@Expires WHERE IPAddress=@IPAddress", conn);
					DbUtils.AddParameter(cmd, "@Expires", expires);
					DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);
					if (cmd.ExecuteNonQuery() == 0)
					{
						cmd = DbUtils.CreateCommand("INSERT INTO LockedOut (IPAddress,Expires) VALUES (@IPAddress,@Expires)", conn);
						DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);
						DbUtils.AddParameter(cmd, "@Expires", expires);
						cmd.ExecuteNonQuery();
					}
				}
			}
		}

		public static bool IsLockedOut(string connString, string ipAddress)
		{
			using (IDbConnection conn = DbUtils.CreateConnection(connString))
			{
				conn.Open();
				// A row counts only while Expires is strictly later than now.
				IDbCommand cmd = DbUtils.CreateCommand("SELECT Count(RecNo) FROM LockedOut WHERE IPAddress=@IPAddress AND Expires>@Now", conn);
				DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);
				DbUtils.AddParameter(cmd, "@Now", DateTime.Now);
				return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
			}
		}

		// Records one failed attempt; when errorsCount of them fall within the grace period, locks the address out
		// for lockoutPeriod minutes and returns true
		public static bool RegisterError(string connString, string ipAddress, string reason, int errorsCount, int gracePeriod, int lockoutPeriod)
		{
			lock (lockObj)
			{
				using (IDbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					DateTime now = DateTime.Now;
					IDbCommand cmd = DbUtils.CreateCommand("INSERT INTO AutoLockout (IPAddress,ErrorTime,Reason) VALUES (@IPAddress,@ErrorTime,@Reason)", conn);
					DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);
					DbUtils.AddParameter(cmd, "@ErrorTime", now);
					DbUtils.AddParameter(cmd, "@Reason", reason ?? "");
					cmd.ExecuteNonQuery();

					// Example: errorsCount 3 and gracePeriod 10 with failures at minutes 0, 4 and
					// 9; the third call counts three rows since minute -1 and locks out. With
					// failures at 0, 4 and 11 it counts only two, since minute 1.
					cmd = DbUtils.CreateCommand("SELECT Count(RecNo) FROM AutoLockout WHERE IPAddress=@IPAddress AND ErrorTime>=@Since", conn);
					DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);
					DbUtils.AddParameter(cmd, "@Since", now.AddMinutes(-gracePeriod));
					if (Convert.ToInt32(cmd.ExecuteScalar()) < errorsCount)
						return false;

					// All of the address's attempts are deleted, so counting starts again from
					// zero after the lockout.
					cmd = DbUtils.CreateCommand("DELETE FROM AutoLockout WHERE IPAddress=@IPAddress", conn);
					DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);
					cmd.ExecuteNonQuery();
				}
				// Runs after the connection above is disposed; the expiry is measured from now,
				// not from the first failure.
				Lockout(connString, ipAddress, DateTime.Now.AddMinutes(lockoutPeriod));
				return true;
			}
		}

		// Forgets the failed attempts counted so far
		public static void Reset(string connString)
		{
			lock (lockObj)
			{
				using (IDbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					// Counted attempts for every address are removed; existing entries in
					// LockedOut stay.
					IDbCommand cmd = DbUtils.CreateCommand("DELETE FROM AutoLockout", conn);
					cmd.ExecuteNonQuery();
				}
			}
		}

		// Removes expired lockouts; over 5000 records the table is emptied and -1 returned
		public static int CleanUpLockedOut(string connString)
		{
			lock (lockObj)
			{
				using (IDbConnection conn = DbUtils.CreateConnection(connString))
				{
					conn.Open();
					IDbCommand cmd = DbUtils.CreateCommand("SELECT Count(RecNo) FROM LockedOut", conn);
					// Same rule as the address cache: 5001 or more rows empties the table,
					// unexpired lockouts included, and the method returns -1 instead of a count.
					if (Convert.ToInt32(cmd.ExecuteScalar()) > 5000)
					{
						cmd = DbUtils.CreateCommand(conn is System.Data.SqlClient.SqlConnection ? "TRUNCATE TABLE LockedOut" : "DELETE FROM LockedOut", conn);
						cmd.ExecuteNonQuery();
						return -1;
					}
					cmd = DbUtils.CreateCommand("DELETE FROM LockedOut WHERE Expires<@Now", conn);
					DbUtils.AddParameter(cmd, "@Now", DateTime.Now);
					return cmd.ExecuteNonQuery();
				}
			}
		}
	}
}
