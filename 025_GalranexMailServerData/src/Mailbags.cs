/*
 * Reads and writes the Mailbags table and the single 'Default' row of DefaultMailbag; the async
 * variants run the same synchronous code on the thread pool. A name from a caller is first
 * resolved through GetDomainByAlias, which matches it case-insensitively against every mailbag's
 * DomainName and Aliases, so an alias leads to its owning mailbag. Inserts and updates share one
 * lock, so the duplicate check and the write happen together within this process.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

using Galranex.MailServer.Data.Records;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// Mailbags (the Mailbags table): domains whose mail is kept and relayed on to their own server.
	/// </summary>
	public static class Mailbags
	{
		/// <summary>
		/// Held across check-and-write sequences; reads and DeleteMailbag do not take it.
		/// </summary>
		private static readonly object theLock = new object();

		/// <summary>
		/// Columns written by both insert and update. RecNo is not among them: InsertMailbag reads
		/// it back afterwards and UpdateMailbag selects the row by it.
		/// </summary>
		private static readonly string[] mailbagColumns = {
			"DomainName", "Aliases", "ValidRecipients", "RelayServer", "RelayPort", "Suspended", "NumberOfAttempts",
			"IntervalBetweenAttempts", "DeliveryIntervalIncrement", "MainServer", "CheckMainExchanger", "GlobalTextFilters",
			"GlobalAttachmentFilters", "ClamAntivirus", "Spf", "Greylisting", "ReversePtr", "Dnsbl", "AddressVerification", "GeoIp" };

		/// <summary>
		/// The subset kept in DefaultMailbag; these are the same fields
		/// MailbagRecord.AssignDefaults copies.
		/// </summary>
		private static readonly string[] defaultMailbagColumns = {
			"RelayPort", "Suspended", "NumberOfAttempts", "IntervalBetweenAttempts", "DeliveryIntervalIncrement" };

		/// <summary>The mailbag domain a name stands for (the mailbag itself or one of its aliases); "" when none.</summary>
		public static string GetDomainByAlias(string connString, string domainName)
		{
			if (string.IsNullOrEmpty(domainName))
				return "";
			string name = domainName.Trim();
			// Loads every mailbag on each call and scans them in DomainName order. The first
			// mailbag whose name or alias matches wins, and the stored DomainName spelling is
			// returned.
			foreach (MailbagRecord rec in GetMailbags(connString))
			{
				if (string.Compare(rec.DomainName, name, true) == 0)
					return rec.DomainName;
				// Aliases is free text split on line breaks, commas, semicolons, spaces and tabs,
				// so "a.com, b.com" yields a.com and b.com.
				foreach (string alias in SplitLines(rec.Aliases))
					if (string.Compare(alias, name, true) == 0)
						return rec.DomainName;
			}
			return "";
		}

		public static Task<string> GetDomainByAliasAsync(string connString, string domainName)
		{
			return Task.Run(() => GetDomainByAlias(connString, domainName));
		}

		/// <summary>The mailbag of a domain name or mailbag alias; null when none.</summary>
		public static MailbagRecord GetMailbagRecord(string connString, string domainName)
		{
			string mailbag = GetDomainByAlias(connString, domainName);
			if (mailbag == "")
				return null;
			// Queries by the resolved mailbag name, not the name passed in, so looking up an alias
			// returns its owner's row.
			return DbRecords.Record<MailbagRecord>(connString, null, "SELECT * FROM Mailbags WHERE DomainName=@DomainName", "@DomainName", mailbag);
		}

		public static Task<MailbagRecord> GetMailbagRecordAsync(string connString, string domainName)
		{
			return Task.Run(() => GetMailbagRecord(connString, domainName));
		}

		public static List<MailbagRecord> GetMailbags(string connString)
		{
			return DbRecords.Records<MailbagRecord>(connString, null, "SELECT * FROM Mailbags ORDER BY DomainName");
		}

		public static Task<List<MailbagRecord>> GetMailbagsAsync(string connString)
		{
			return Task.Run(() => GetMailbags(connString));
		}

		public static int TotalMailbags(string connString)
		{
			return DbRecords.ToInt(DbRecords.Scalar(connString, "SELECT COUNT(*) FROM Mailbags"), 0);
		}

		public static void InsertMailbag(string connString, MailbagRecord mailbagRecord)
		{
			lock (theLock)
			{
				// Rejects a name that is already any mailbag's name or alias.
				if (GetDomainByAlias(connString, mailbagRecord.DomainName) != "")
					throw new Exception(string.Format("Domain name {0} already exists as a mailbag, or mailbag alias", mailbagRecord.DomainName));
				using (DbConnection conn = DbRecords.Open(connString))
				using (DbCommand cmd = DbRecords.Command(conn, DbRecords.InsertSql("Mailbags", mailbagColumns)))
				{
					DbRecords.AddParameters(cmd, mailbagRecord, mailbagColumns, null);
					cmd.ExecuteNonQuery();
				}
				// Reads the table's RecNo back by DomainName and stores it on the caller's record,
				// replacing the -1 the record starts with.
				mailbagRecord.RecNo = DbRecords.ToInt(DbRecords.Scalar(connString, "SELECT RecNo FROM Mailbags WHERE DomainName=@DomainName",
					"@DomainName", mailbagRecord.DomainName));
			}
		}

		public static Task InsertMailbagAsync(string connString, MailbagRecord mailbagRecord)
		{
			return Task.Run(() => InsertMailbag(connString, mailbagRecord));
		}

		public static void UpdateMailbag(string connString, MailbagRecord mailbagRecord)
		{
			lock (theLock)
			{
				using (DbConnection conn = DbRecords.Open(connString))
				using (DbCommand cmd = DbRecords.Command(conn, DbRecords.UpdateSql("Mailbags", mailbagColumns, "RecNo=@RecNo")))
				{
					DbRecords.AddParameters(cmd, mailbagRecord, mailbagColumns, null);
					Galranex.MailServer.Db.DbUtils.AddParameter(cmd, "@RecNo", mailbagRecord.RecNo);
					cmd.ExecuteNonQuery();
				}
			}
		}

		public static Task UpdateMailbagAsync(string connString, MailbagRecord mailbagRecord)
		{
			return Task.Run(() => UpdateMailbag(connString, mailbagRecord));
		}

		public static void DeleteMailbag(string connString, string domainName)
		{
			// Matches the exact DomainName; an alias is not resolved here.
			DbRecords.Execute(connString, "DELETE FROM Mailbags WHERE DomainName=@DomainName", "@DomainName", domainName);
		}

		public static Task DeleteMailbagAsync(string connString, string domainName)
		{
			return Task.Run(() => DeleteMailbag(connString, domainName));
		}

		public static DefaultMailbagRecord GetDefaultMailbagRecord(string connString)
		{
			// When no 'Default' row exists, returns a new record carrying its built-in values:
			// port 25, 50 attempts and interval 60.
			return DbRecords.Record<DefaultMailbagRecord>(connString, null, "SELECT * FROM DefaultMailbag WHERE ProfileName='Default'")
				?? new DefaultMailbagRecord();
		}

		public static void UpdateDefaultMailbagRecord(string connString, DefaultMailbagRecord defaultMailbagRecord)
		{
			lock (theLock)
			{
				bool exists = DbRecords.Scalar(connString, "SELECT RecNo FROM DefaultMailbag WHERE ProfileName='Default'") != null;
				// Updates the 'Default' row when it exists; otherwise inserts one with SQL built
				// here, e.g. INSERT INTO DefaultMailbag (ProfileName,RelayPort,...) VALUES
				// ('Default',@RelayPort,...).
				string sql = exists ? DbRecords.UpdateSql("DefaultMailbag", defaultMailbagColumns, "ProfileName='Default'")
					: "INSERT INTO DefaultMailbag (ProfileName," + string.Join(",", defaultMailbagColumns) + ") VALUES ('Default',@" + string.Join(",@", defaultMailbagColumns) + ")";
				using (DbConnection conn = DbRecords.Open(connString))
				using (DbCommand cmd = DbRecords.Command(conn, sql))
				{
					DbRecords.AddParameters(cmd, defaultMailbagRecord, defaultMailbagColumns, null);
					cmd.ExecuteNonQuery();
				}
			}
		}

		private static IEnumerable<string> SplitLines(string text)
		{
			foreach (string s in (text ?? "").Split(new char[] { '\r', '\n', ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				yield return s.Trim();
		}
	}
}
