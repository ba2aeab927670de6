/*
 * Keeps one UserStats row per user and day, holding in and out message and byte counts. Each
 * incoming delivery adds to today's row and creates the row on first use. A day is matched as the
 * range from midnight to the next midnight, so a Day value with a time part still counts for its
 * date.
 */
using System;
using System.Data.Common;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// Daily message counts per user (the UserStats table).
	/// </summary>
	public static class UserStats
	{
		/// <summary>
		/// Keeps the lookup and the insert together, so two deliveries in this process cannot both
		/// create today's row.
		/// </summary>
		private static readonly object theLock = new object();

		/// <summary>Counts one message of the given size delivered to the user today.</summary>
		public static void IncrementInStatistics(int userRecNo, int bytes, string connString)
		{
			lock (theLock)
			{
				using (DbConnection conn = DbRecords.Open(connString))
				{
					object recNo;
					using (DbCommand cmd = DbRecords.Command(conn, "SELECT RecNo FROM UserStats WHERE UserRecNo=@UserRecNo AND Day>=@Day AND Day<@NextDay",
						"@UserRecNo", userRecNo, "@Day", DateTime.Today, "@NextDay", DateTime.Today.AddDays(1)))
						recNo = cmd.ExecuteScalar();
					// With no row yet today, the row is started with TotalIn 1 and the message's
					// bytes; otherwise 1 and the bytes are added to the existing row.
					string sql = recNo == null || recNo == DBNull.Value
						? "INSERT INTO UserStats (UserRecNo,Day,TotalIn,TotalOut,TotalInBytes,TotalOutBytes) VALUES (@UserRecNo,@Day,1,0,@Bytes,0)"
						: "UPDATE UserStats SET TotalIn=TotalIn+1,TotalInBytes=TotalInBytes+@Bytes WHERE RecNo=@RecNo";
					// Both statements get the same parameters; the -1 only fills @RecNo when
					// inserting.
					using (DbCommand cmd = DbRecords.Command(conn, sql, "@UserRecNo", userRecNo, "@Day", DateTime.Today, "@Bytes", bytes, "@RecNo", recNo ?? -1))
						cmd.ExecuteNonQuery();
				}
			}
		}

		/// <summary>Fills the counts of one day; leaves them as they are when the day has none.</summary>
		public static void GetValuesForDate(string connString, int userRecNo, DateTime date, ref int totalOut, ref int totalOutBytes, ref int totalIn, ref int totalInBytes)
		{
			using (DbConnection conn = DbRecords.Open(connString))
			using (DbCommand cmd = DbRecords.Command(conn, "SELECT TotalOut,TotalOutBytes,TotalIn,TotalInBytes FROM UserStats WHERE UserRecNo=@UserRecNo AND Day>=@Day AND Day<@NextDay",
				"@UserRecNo", userRecNo, "@Day", date.Date, "@NextDay", date.Date.AddDays(1)))
			using (DbDataReader r = cmd.ExecuteReader())
			{
				// Only the first matching row is read, and null columns read as 0.
				if (r.Read())
				{
					totalOut = DbRecords.ToInt(r["TotalOut"], 0);
					totalOutBytes = DbRecords.ToInt(r["TotalOutBytes"], 0);
					totalIn = DbRecords.ToInt(r["TotalIn"], 0);
					totalInBytes = DbRecords.ToInt(r["TotalInBytes"], 0);
				}
			}
		}

		public static void ResetStatsForUser(string connString, int userRecNo)
		{
			DbRecords.Execute(connString, "DELETE FROM UserStats WHERE UserRecNo=@UserRecNo", "@UserRecNo", userRecNo);
		}
	}
}
