/*
 * Reads and writes address book entries through DbRecords. The table's UserNo column corresponds
 * to the record's UserRecNo property, and contactMap translates between them in both directions.
 * Inserts and updates share Write, which binds the same four columns.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// Users' address books (the Contacts table).
	/// </summary>
	public static class Contacts
	{
		/// <summary>
		/// RecNo is absent, so an insert leaves it to the database and an update binds it
		/// separately in Write.
		/// </summary>
		private static readonly string[] contactColumns = { "UserNo", "Name", "Shortcut", "Email" };

		/// <summary>
		/// The dictionary is case-insensitive, so a reader column reported as "userno" still maps.
		/// </summary>
		private static readonly Dictionary<string, string> contactMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "UserNo", "UserRecNo" } };

		public static List<ContactRecord> GetContactsForUser(string connString, int userRecNo)
		{
			return DbRecords.Records<ContactRecord>(connString, contactMap, "SELECT * FROM Contacts WHERE UserNo=@UserNo ORDER BY Name", "@UserNo", userRecNo);
		}

		public static ContactRecord GetContactRecord(string connString, int recNo)
		{
			return DbRecords.Record<ContactRecord>(connString, contactMap, "SELECT * FROM Contacts WHERE RecNo=@RecNo", "@RecNo", recNo);
		}

		public static bool ShortcutExists(string connString, int userRecNo, string shortcut)
		{
			// The comparison ignores case, because both the column and the argument are
			// upper-cased, so "Bob" and "BOB" clash. A null shortcut is searched as "".
			return DbRecords.Scalar(connString, "SELECT RecNo FROM Contacts WHERE UserNo=@UserNo AND UPPER(Shortcut)=@Shortcut",
				"@UserNo", userRecNo, "@Shortcut", (shortcut ?? "").Trim().ToUpper()) != null;
		}

		public static void AddContactRecord(string connString, ContactRecord contactRecord)
		{
			Write(connString, DbRecords.InsertSql("Contacts", contactColumns), contactRecord);
		}

		public static void UpdateContactRecord(string connString, ContactRecord contactRecord)
		{
			Write(connString, DbRecords.UpdateSql("Contacts", contactColumns, "RecNo=@RecNo"), contactRecord);
		}

		public static void DeleteContactRecord(string connString, int recNo)
		{
			DbRecords.Execute(connString, "DELETE FROM Contacts WHERE RecNo=@RecNo", "@RecNo", recNo);
		}

		private static void Write(string connString, string sql, ContactRecord contactRecord)
		{
			using (DbConnection conn = DbRecords.Open(connString))
			using (DbCommand cmd = DbRecords.Command(conn, sql))
			{
				DbRecords.AddParameters(cmd, contactRecord, contactColumns, contactMap);
				// Only the UPDATE text has a WHERE on @RecNo, so the extra parameter is bound just
				// there.
				if (sql.Contains("@RecNo"))
					Galranex.MailServer.Db.DbUtils.AddParameter(cmd, "@RecNo", contactRecord.RecNo);
				cmd.ExecuteNonQuery();
			}
		}
	}
}
