/*
 * Records when each client IP address was last validated, one PopBeforeSmtp row per address, and
 * answers whether an address is still inside a time window. Each public method opens its own
 * connection, works under one static lock and closes the connection in finally. The lock keeps the
 * read-then-insert-or-update steps from different threads from interleaving. The private helpers
 * reuse the caller's connection and take the same lock again, which a C# monitor allows on the
 * same thread.
 */
using System;
using System.Data;
using System.Data.SqlClient;


using Galranex.MailServer.Db;


namespace Galranex.MailServer.Data
{
	public static class PopBeforeSmtp
	{
		private static readonly object theLock = new object();

		private static DateTime GetDateValidated(IDbConnection conn, string ipAddress)
		{
			lock (theLock)
			{
				string cmdString = "SELECT DateValidated FROM PopBeforeSmtp WHERE IPAddress=@IPAddress";

				IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);

				DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);

				object result = cmd.ExecuteScalar();
				// A missing row gives null from ExecuteScalar, not DBNull, so that case reaches
				// Convert.ToDateTime. That call also returns MinValue for null, so both cases mean
				// the address was never validated.
				if (result == DBNull.Value)
				{ return DateTime.MinValue; }

				return Convert.ToDateTime(result);
			}
		}

		public static void Reset(string connString)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();

				try
				{
					string cmdString;
					// SQL Server connections clear the table with TRUNCATE; other providers get a
					// plain DELETE.
					if (conn is SqlConnection)
					{ cmdString = "TRUNCATE TABLE PopBeforeSmtp"; }
					else
					{ cmdString = "DELETE FROM PopBeforeSmtp"; }

					IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
					cmd.ExecuteNonQuery();
				}
				finally
				{
					conn.Close();
				}
			}
		}

		public static bool IsValidated(string connString, string ipAddress, int validityInterval)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();

				try
				{
					DateTime dateValidated = GetDateValidated(conn, ipAddress);

					if (dateValidated == DateTime.MinValue)
					{ return false; }

					// The address stays valid while now is before the stamp plus the interval in
					// minutes. For example, a stamp of 10:00 with 30 gives true until 10:30.
					return DateTime.Now < dateValidated.AddMinutes(validityInterval);
				}
				finally
				{
					conn.Close();
				}
			}
		}

		public static void UpdateValidation(string connString, string ipAddress)
		{
			lock (theLock)
			{
				IDbConnection conn = DbUtils.CreateConnection(connString);
				conn.Open();

				try
				{
					DateTime dateValidated = GetDateValidated(conn, ipAddress);
					// MinValue means there is no row yet, so one is inserted; otherwise the
					// existing row's timestamp is refreshed to now.
					if (dateValidated == DateTime.MinValue)
					{ InsertRecord(conn, ipAddress); }
					else
					{ UpdateRecord(conn, ipAddress); }
				}
				finally
				{
					conn.Close();
				}
			}
		}

		private static void UpdateRecord(IDbConnection conn, string ipAddress)
		{
			lock (theLock)
			{
				string cmdString = "UPDATE PopBeforeSmtp SET DateValidated=@DateValidated WHERE IPAddress=@IPAddress";

				IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);

				DbUtils.AddParameter(cmd, "@DateValidated", DateTime.Now);

				DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);

				cmd.ExecuteNonQuery();
			}
		}

		private static void InsertRecord(IDbConnection conn, string ipAddress)
		{
			lock (theLock)
			{
				string cmdString = "INSERT INTO PopBeforeSmtp (DateValidated, IPAddress) VALUES (@DateValidated, @IPAddress)";

				IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);

				DbUtils.AddParameter(cmd, "@DateValidated", DateTime.Now);

				DbUtils.AddParameter(cmd, "@IPAddress", ipAddress);

				cmd.ExecuteNonQuery();
			}
		}
	}
}
