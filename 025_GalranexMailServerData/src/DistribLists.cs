/*
 * Manages distribution lists, each identified by list name plus domain group, through DbRecords
 * with columns named like the DistribListRecord properties. Lookups upper-case both sides, so
 * names match regardless of case. InsertDistribList enforces uniqueness and the group's list limit
 * before writing, then reads back the new RecNo. The Count methods classify member addresses by
 * whether their domain belongs to a domain group.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

using Galranex.MailServer.Utils;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// Distribution lists of the domain groups (the DistribLists table).
	/// </summary>
	public static class DistribLists
	{
		/// <summary>
		/// Serializes InsertDistribList within this process, so two inserts of the same name cannot
		/// both pass the existence check.
		/// </summary>
		private static readonly object theLock = new object();

		/// <summary>
		/// RecNo is left out, so the database assigns it on insert; UpdateDistribList binds it
		/// separately.
		/// </summary>
		private static readonly string[] listColumns = { "ListName", "DomainGroup", "TrustedOnly", "MembersOnly", "Members" };

		public static DistribListRecord GetDistribListRecord(string connString, string listName, string domainGroup)
		{
			// The list name goes through StringUtils.PickUserName first, so an address form
			// matches the list name, which IsDistribList relies on.
			return DbRecords.Record<DistribListRecord>(connString, null,
				"SELECT * FROM DistribLists WHERE UPPER(ListName)=@ListName AND UPPER(DomainGroup)=@DomainGroup",
				"@ListName", StringUtils.PickUserName(listName ?? "").Trim().ToUpper(), "@DomainGroup", (domainGroup ?? "").Trim().ToUpper());
		}

		public static DistribListRecord GetDistribListRecordByRecNo(string connString, int recNo)
		{
			return DbRecords.Record<DistribListRecord>(connString, null, "SELECT * FROM DistribLists WHERE RecNo=@RecNo", "@RecNo", recNo);
		}

		public static int GetDistribListRecNo(string connString, string listName, string domainGroup)
		{
			DistribListRecord rec = GetDistribListRecord(connString, listName, domainGroup);
			// -1 means no such list.
			return rec == null ? -1 : rec.RecNo;
		}

		/// <summary>True when the name (or the user part of an address) is a list of the domain group.</summary>
		public static bool IsDistribList(string connString, string address, string domainGroup)
		{
			return GetDistribListRecNo(connString, address, domainGroup) != -1;
		}

		public static List<string> GetDistribListsForDomainGroup(string connString, string domainGroup)
		{
			return DbRecords.Strings(connString, "SELECT ListName FROM DistribLists WHERE UPPER(DomainGroup)=@DomainGroup ORDER BY ListName",
				"@DomainGroup", (domainGroup ?? "").Trim().ToUpper());
		}

		public static Task<List<string>> GetDistribListsForDomainGroupAsync(string connString, string domainGroup)
		{
			// Runs the synchronous query on a thread-pool thread; no asynchronous database calls
			// are made.
			return Task.Run(() => GetDistribListsForDomainGroup(connString, domainGroup));
		}

		public static void InsertDistribList(string connString, DistribListRecord distribListRecord)
		{
			lock (theLock)
			{
				if (GetDistribListRecNo(connString, distribListRecord.ListName, distribListRecord.DomainGroup) != -1)
					throw new Exception("List with this name already exists");
				using (DbConnection conn = DbRecords.Open(connString))
				{
					// The check below applies only when the limit is positive, so zero or less
					// means no limit. For example, with a limit of 5 and 5 existing lists the
					// insert throws.
					int maxLists = DomainsAndGroups.GetMaxDistribListsForDomainGroup(conn, distribListRecord.DomainGroup);
					if (maxLists > 0 && GetDistribListsForDomainGroup(connString, distribListRecord.DomainGroup).Count >= maxLists)
						throw new Exception(string.Format("Domain group {0} cannot hold more than {1} distribution lists", distribListRecord.DomainGroup, maxLists));
					using (DbCommand cmd = DbRecords.Command(conn, DbRecords.InsertSql("DistribLists", listColumns)))
					{
						DbRecords.AddParameters(cmd, distribListRecord, listColumns, null);
						cmd.ExecuteNonQuery();
					}
				}
				// The insert does not return the new key, so the record is looked up again by name
				// and group to fill in RecNo.
				distribListRecord.RecNo = GetDistribListRecNo(connString, distribListRecord.ListName, distribListRecord.DomainGroup);
			}
		}

		public static void UpdateDistribList(string connString, DistribListRecord distribListRecord)
		{
			using (DbConnection conn = DbRecords.Open(connString))
			using (DbCommand cmd = DbRecords.Command(conn, DbRecords.UpdateSql("DistribLists", listColumns, "RecNo=@RecNo")))
			{
				DbRecords.AddParameters(cmd, distribListRecord, listColumns, null);
				Galranex.MailServer.Db.DbUtils.AddParameter(cmd, "@RecNo", distribListRecord.RecNo);
				cmd.ExecuteNonQuery();
			}
		}

		public static void DeleteDistribList(string connString, int recNo)
		{
			DbRecords.Execute(connString, "DELETE FROM DistribLists WHERE RecNo=@RecNo", "@RecNo", recNo);
		}

		public static Task DeleteDistribListAsync(string connString, string listName, string domainGroup)
		{
			// Unlike GetDistribListRecord, the name here is matched as given, without
			// PickUserName.
			return Task.Run(() => DbRecords.Execute(connString, "DELETE FROM DistribLists WHERE UPPER(ListName)=@ListName AND UPPER(DomainGroup)=@DomainGroup",
				"@ListName", listName.Trim().ToUpper(), "@DomainGroup", domainGroup.Trim().ToUpper()));
		}

		/// <summary>Members whose domain is served here.</summary>
		public static int CountLocals(string connString, string members)
		{
			DistribListRecord rec = new DistribListRecord { Members = members };
			int count = 0;
			// A temporary record is built only to reuse MemberEmails for splitting the members
			// text; one database lookup runs per member.
			foreach (string email in rec.MemberEmails)
				if (!string.IsNullOrEmpty(DomainsAndGroups.GetDomainGroupByDomainName(connString, StringUtils.PickDomain(email))))
					count++;
			return count;
		}

		/// <summary>Members whose domain is not served here.</summary>
		public static int CountExternals(string connString, string members)
		{
			// For example, 5 members of which 3 are local give 2. The members are parsed again,
			// and CountLocals runs its lookups once more.
			return new DistribListRecord { Members = members }.MemberEmails.Length - CountLocals(connString, members);
		}
	}
}
