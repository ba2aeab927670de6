/*
 * Keeps one token per address in the RemotingTokens table, each with an expiry time, and checks
 * presented tokens against it. Registering updates the address's row or inserts a new one. A
 * successful check also pushes the expiry forward, which gives a sliding window. The expiry length
 * in minutes is read from the Default server settings profile, falling back to 30, over a separate
 * connection each time a row is written. Public methods open a connection, pass it to the private
 * query helpers and close it in finally.
 */
using System;
using System.Data;
using System.Data.Common;

using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data
{
	public class RemotingTokensHandler
	{
		#region --- public ---

		public static void RegisterToken(string address, string token, string connString)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();

			try
			{
				// An existing row for the address is overwritten, so a second registration
				// replaces the earlier token instead of adding a row.
				int recNo = GetTokenRecordForAddress(conn, address);
				if (recNo > -1)
				{
					UpdateToken(conn, recNo, token, connString);
				}
				else
				{
					InsertToken(conn, address, token, connString);
				}
			}
			finally
			{
				conn.Close();
			}
		}

		public static bool TokenIsValid(string address, string token, string connString)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();

			try
			{
				// The lookup matches address and token together; when no row matches, it returns
				// -1 and the check fails.
				int recNo = GetTokenRecordNumber(conn, address, token);
				if (recNo == -1) return false;

				DateTime expires = GetTokenExpiryDate(conn, recNo);
				// An expired row fails here even though it still exists, until RemoveExpiredTokens
				// deletes it.
				if (expires < DateTime.Now) return false;

				string s = GetToken(conn, recNo);
				// The stored value is trimmed before this case-insensitive comparison, so padding
				// in the column does not cause a mismatch.
				if (string.Compare(s, token, true) != 0) return false;

				// Rewrites the same token with a fresh expiry, so each successful check extends
				// its life by the configured number of minutes.
				UpdateToken(conn, recNo, token, connString);

				return true;
			}
			finally
			{
				conn.Close();
			}
		}

		#endregion

		#region --- private ---

		private static string GetToken(IDbConnection conn, int recNo)
		{
			string cmdString = "SELECT Token FROM RemotingTokens WHERE RecNo=@RecNo";
			IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
			DbUtils.AddParameter(cmd, "@RecNo", recNo);

			object result = cmd.ExecuteScalar();
			if (result == DBNull.Value || result == null) return "";

			return Convert.ToString(result).Trim();
		}

		public static void RemoveExpiredTokens(string connString)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				// Deletes every row whose expiry is earlier than the current local time.
				string cmdString = "DELETE FROM RemotingTokens WHERE Expires<@Expires";

				IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
				DbUtils.AddParameter(cmd, "@Expires", DateTime.Now);
				cmd.ExecuteNonQuery();
			}
			finally
			{
				conn.Close();
			}
		}

		private static DateTime GetTokenExpiryDate(IDbConnection conn, int recNo)
		{
			string cmdString = "SELECT Expires FROM RemotingTokens WHERE RecNo=@RecNo";
			IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
			DbUtils.AddParameter(cmd, "@RecNo", recNo);

			object result = cmd.ExecuteScalar();
			if (result == DBNull.Value || result == null) return DateTime.MinValue;

			return Convert.ToDateTime(result);
		}

		private static int GetTokenRecordNumber(IDbConnection conn, string address, string token)
		{
			string cmdString = "SELECT RecNo FROM RemotingTokens WHERE Address=@Address AND Token=@Token";

			IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
			DbUtils.AddParameter(cmd, "@Address", address);
			DbUtils.AddParameter(cmd, "@Token", token);

			object result = cmd.ExecuteScalar();
			if (result == DBNull.Value || result == null) return -1;
			return Convert.ToInt32(result);
		}

		private static int GetWebTokenExpiry(string connString)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();

			try
			{
				string cmdString = "SELECT WebTokenExpiry FROM ServerSettings WHERE ProfileName='Default'";

				IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);

				object result = cmd.ExecuteScalar();
				// A missing settings row or a NULL column yields 30 minutes.
				if (result == null || result == DBNull.Value) return 30;

				return Convert.ToInt32(result);
			}
			finally
			{
				conn.Close();
			}
		}

		private static void InsertToken(IDbConnection conn, string address, string token, string connString)
		{
			string cmdString = "INSERT INTO RemotingTokens (Address,Token,Expires) VALUES (@Address,@Token,@Expires)";

			IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);

			DbUtils.AddParameter(cmd, "@Address", address);
			DbUtils.AddParameter(cmd, "@Token", token);
			// The expiry is local time plus the configured minutes. For example, 30 minutes at
			// 14:00 gives 14:30.
			DbUtils.AddParameter(cmd, "@Expires", DateTime.Now.AddMinutes(GetWebTokenExpiry(connString)));

			cmd.ExecuteNonQuery();
		}

		private static void UpdateToken(IDbConnection conn, int recNo, string token, string connString)
		{
			string cmdString = "UPDATE RemotingTokens SET Token=@Token,Expires=@Expires WHERE RecNo=@RecNo";

			IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);

			DbUtils.AddParameter(cmd, "@Token", token);
			DbUtils.AddParameter(cmd, "@Expires", DateTime.Now.AddMinutes(GetWebTokenExpiry(connString)));
			DbUtils.AddParameter(cmd, "@RecNo", recNo);

			cmd.ExecuteNonQuery();
		}

		private static int GetTokenRecordForAddress(IDbConnection conn, string address)
		{
			string cmdString = "SELECT RecNo FROM RemotingTokens WHERE Address=@Address";

			IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
			DbUtils.AddParameter(cmd, "@Address", address);

			object result = cmd.ExecuteScalar();
			// Returns -1 when there is no row; ExecuteScalar gives null when the query returns no
			// result.
			if (result == DBNull.Value || result == null) return -1;
			return Convert.ToInt32(result);
		}

		#endregion
	}
}
