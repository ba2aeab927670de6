using System;
using System.Collections.Generic;
using System.Data.Common;

using Galranex.MailServer.RemotingInterface;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// White and black lists of the accounts in the paranoid database (table ParanoidLists:
	/// RecNo, UserName, Domain, WhiteList, ListText).
	/// </summary>
	public static class ParanoidLists
	{
		/// <summary>The list entries of an account; whiteList 1 = white list, 0 = black list.</summary>
		public static List<ParanoidListRecord> GetAllRecords(string connString, string userName, string domain, int whiteList)
		{
			return DbRecords.Records<ParanoidListRecord>(connString, null,
				"SELECT RecNo,ListText FROM ParanoidLists WHERE UPPER(UserName)=@UserName AND UPPER(Domain)=@Domain AND WhiteList=@WhiteList ORDER BY ListText",
				"@UserName", (userName ?? "").ToUpper(), "@Domain", (domain ?? "").ToUpper(), "@WhiteList", whiteList);
		}

		/// <summary>True when the paranoid database holds lists for the account.</summary>
		public static bool AccountExists(string connString, string userName, string domain)
		{
			return DbRecords.ToInt(DbRecords.Scalar(connString, "SELECT COUNT(*) FROM ParanoidLists WHERE UPPER(UserName)=@UserName AND UPPER(Domain)=@Domain",
				"@UserName", (userName ?? "").ToUpper(), "@Domain", (domain ?? "").ToUpper()), 0) > 0;
		}

		/// <summary>True when the list entry recNo belongs to the account.</summary>
		public static bool IsAccountRecord(string connString, int recNo, string userName, string domain)
		{
			return DbRecords.Scalar(connString, "SELECT RecNo FROM ParanoidLists WHERE RecNo=@RecNo AND UPPER(UserName)=@UserName AND UPPER(Domain)=@Domain",
				"@RecNo", recNo, "@UserName", (userName ?? "").ToUpper(), "@Domain", (domain ?? "").ToUpper()) != null;
		}

		public static void UpdateRecord(string connString, ParanoidListRecord record)
		{
			DbRecords.Execute(connString, "UPDATE ParanoidLists SET ListText=@ListText WHERE RecNo=@RecNo", "@ListText", record.ListText, "@RecNo", record.RecNo);
		}

		public static void DeleteRecord(string connString, ParanoidListRecord record)
		{
			DbRecords.Execute(connString, "DELETE FROM ParanoidLists WHERE RecNo=@RecNo", "@RecNo", record.RecNo);
		}
	}
}
