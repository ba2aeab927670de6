/*
 * Keeps two SMS tables: SMS_Tracker holds one counter per device, and SMS_Router records each sent
 * subject under a device and counter so that a later lookup by the same pair returns it. Every
 * public method opens its own connection from the given connection string and closes it in a
 * finally block, even when the command throws. GetCounter must run for a device before
 * UpdateCounter has any effect, because only GetCounter creates the tracker row.
 */
using Galranex.MailServer.Db;
using System;
using System.Data;

namespace Galranex.MailServer.Data
{
	public class SMSUtils
	{
		/// <summary>
		/// Returns the trimmed subject for the device and counter pair. If no row matches or the
		/// column is NULL, it returns an empty string. If several rows match, ExecuteScalar takes
		/// the first column of the first row.
		/// </summary>
		public static string GetSubject(string connString, string smsDevice, int counter)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				string cmdString = "SELECT OriginalSubject FROM SMS_Router WHERE SMSDevice=@SMSDevice AND Counter=@Counter";
				IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
				DbUtils.AddParameter(cmd, "@SMSDevice", smsDevice);
				DbUtils.AddParameter(cmd, "@Counter", counter);
				object obj = cmd.ExecuteScalar();
				if (obj == null || obj == DBNull.Value)
					return "";
				return Convert.ToString(obj).ToString().Trim();
			}
			finally
			{
				conn.Close();
			}
		}

		public static void RegisterWithRouter(
		  string connString,
		  string subject,
		  string smsDevice,
		  int counter)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				string cmdString = "INSERT INTO SMS_Router (OriginalSubject,SMSDevice,DateTimeSent,Counter) VALUES (@OriginalSubject,@SMSDevice,@DateTimeSent,@Counter)";
				IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
				DbUtils.AddParameter(cmd, "@OriginalSubject", subject);
				DbUtils.AddParameter(cmd, "@SMSDevice", smsDevice);
				// Stamps the row with local server time, not UTC.
				DbUtils.AddParameter(cmd, "@DateTimeSent", DateTime.Now);
				DbUtils.AddParameter(cmd, "@Counter", counter);
				cmd.ExecuteNonQuery();
			}
			finally
			{
				conn.Close();
			}
		}

		public static void UpdateCounter(string connString, string smsDevice, int counter)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				// Only changes an existing tracker row. For an unknown device the update touches
				// zero rows and nothing is stored.
				string cmdString = "UPDATE SMS_Tracker SET Counter=@Counter WHERE SMSDevice=@SMSDevice";
				IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
				DbUtils.AddParameter(cmd, "@Counter", counter);
				DbUtils.AddParameter(cmd, "@SMSDevice", smsDevice);
				cmd.ExecuteNonQuery();
			}
			finally
			{
				conn.Close();
			}
		}

		public static int GetCounter(string connString, string smsDevice)
		{
			IDbConnection conn = DbUtils.CreateConnection(connString);
			conn.Open();
			try
			{
				// The check, the read and the insert all share this one open connection, so the
				// private helpers below rely on the caller having opened it. A new device gets a
				// row with counter 0 and the method returns 0, the same value that row would read
				// back.
				if (SMSUtils.DeviceRecordExists(smsDevice, conn))
					return SMSUtils.GetTheCounter(smsDevice, conn);
				SMSUtils.AddDevice(smsDevice, conn);
				return 0;
			}
			finally
			{
				conn.Close();
			}
		}

		private static void AddDevice(string smsDevice, IDbConnection conn)
		{
			string cmdString = "INSERT INTO SMS_Tracker (SMSDevice,Counter) VALUES (@SMSDevice,0)";
			IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
			DbUtils.AddParameter(cmd, "@SMSDevice", smsDevice);
			cmd.ExecuteNonQuery();
		}

		private static int GetTheCounter(string smsDevice, IDbConnection conn)
		{
			string cmdString = "SELECT Counter FROM SMS_Tracker WHERE SMSDevice=@SMSDevice";
			IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
			DbUtils.AddParameter(cmd, "@SMSDevice", smsDevice);
			return Convert.ToInt32(cmd.ExecuteScalar());
		}

		private static bool DeviceRecordExists(string smsDevice, IDbConnection conn)
		{
			string cmdString = "SELECT Count(RecNo) FROM SMS_Tracker WHERE SMSDevice=@SMSDevice";
			IDbCommand cmd = DbUtils.CreateCommand(cmdString, conn);
			DbUtils.AddParameter(cmd, "@SMSDevice", smsDevice);
			int num = Convert.ToInt32(cmd.ExecuteScalar());
			return num > 0;
		}
	}
}
