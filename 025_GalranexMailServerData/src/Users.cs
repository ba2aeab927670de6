/*
 * Reads and writes mail user rows and keeps each user's mailbox folders and mailbox keys in step
 * with them. Most lookups trim and upper-case the user name and domain group and compare them with
 * UPPER() of the columns. A user whose AliasOf is set is resolved to the owner of that name in the
 * same domain group for passwords and folders. Sequences that check and then write, such as
 * inserts, updates, moves, deletes and the daily RCPT TO count, run under one shared lock. A
 * password is stored either as given or as a {PBKDF2} string holding a 16-byte salt and a 32-byte
 * hash, and every login check accepts both forms.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Db;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// Mail users (the Users table): records, aliases, passwords, logins and the user mailbox folders.
	/// </summary>
	public static class Users
	{
		/// <summary>
		/// Shared by every writer below, so that a check (a name already taken, a stored password,
		/// today's count) and the write after it are not interleaved with another thread's.
		/// </summary>
		private static readonly object theLock = new object();

		/// <summary>
		/// Marks a stored password as a PBKDF2 hash; anything else in the Password column is
		/// compared as plain text and also serves as the challenge-login secret.
		/// </summary>
		private const string HashPrefix = "{PBKDF2}";

		// Users columns written from UserRecord (column "Usage" holds MailboxUsage)
		private static readonly string[] userColumns = {
			"UserName", "RealName", "DomainGroup", "AliasOf", "Password", "Disabled", "MailboxSize", "Usage", "ForwardAddress",
			"KeepCopies", "RemoveAttachments", "SameAsLogin", "ReturnAddress", "SentItemsFolder", "DeletedItemsFolder", "ArchiveFolder",
			"DummyAccount", "NoPop3", "NoWeb", "NoImap", "NoSmtp", "NoRss", "LastLoginDateTime", "LastLoginProtocol", "LastLoginIPAddress",
			"AutoresponderEnabled", "AutoresponderSubject", "AutoresponderBody", "AutoresponderEncoding", "AutoresponderCharset",
			"AutoResponderHours", "AutoWhiteListing", "AutoWhiteListWaitTime", "WhiteList", "ProviderUserKey", "LastActivityDate",
			"LastPasswordChangedDate", "CreationDate", "AlternateEmail", "PageSize", "DefaultContentType", "DefaultCharset",
			"DefaultEncoding", "UseIFrame", "UseTrashFolder", "DisplayMsgCount", "TextFiltersDisabled", "TextFilters",
			"TextFiltersCaseSensitive", "TextFiltersScanBodies", "AttFiltersDisabled", "AttFilters", "UseJunkFolder", "JunkFolderName",
			"ServerAdmin", "GroupAdmin", "InboxFolderName", "MaxRcptTo", "ActualRcptTo", "RcptToDate", "GlobalTextFilters",
			"GlobalAttachmentFilters", "ClamAntivirus", "Spf", "Greylisting", "ReversePtr", "Dnsbl", "AddressVerification", "GeoIp",
			"ForwardMailFrom", "MD5Secret", "SpamFolder", "SARejectAction", "CalendarId", "NoReply" };

		// Column -> property; null = a column the record derives itself
		private static readonly Dictionary<string, string> userMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
			{ "Usage", "MailboxUsage" }, { "NoGreylisting", null }, { "NoGlobalFiltering", null }, { "ConfirmPassword", null } };

		/// <summary>
		/// These are the DefaultUser columns that UpdateDefaultUserRecord writes; ProfileName is
		/// not among them and is spliced into the insert SQL separately.
		/// </summary>
		private static readonly string[] defaultUserColumns = {
			"MailboxSize", "SameAsLogin", "NoPop3", "NoWeb", "NoImap", "NoSmtp", "NoRss", "AutoresponderEnabled", "AutoresponderSubject",
			"AutoresponderBody", "AutoresponderEncoding", "AutoresponderCharset", "AutoresponderHours", "PageSize", "DefaultCharset",
			"DefaultContentType", "DefaultEncoding", "UseIFrame", "UseTrashFolder", "DisplayMsgCount", "NoGreylisting", "InboxFolderName",
			"MaxRcptTo", "SpamFolder", "SentItemsFolder", "DeletedItemsFolder", "ArchiveFolder" };

		#region Records

		/// <summary>
		/// A null name or group becomes "", and both are trimmed and upper-cased, so " bob" in
		/// "sales" finds BOB in SALES.
		/// </summary>
		public static UserRecord GetUserRecord(string connString, string userName, string domainGroup)
		{
			return DbRecords.Record<UserRecord>(connString, userMap,
				"SELECT * FROM Users WHERE UPPER(UserName)=@UserName AND UPPER(DomainGroup)=@DomainGroup",
				"@UserName", (userName ?? "").Trim().ToUpper(), "@DomainGroup", (domainGroup ?? "").Trim().ToUpper());
		}

		public static UserRecord GetUserRecord(string connString, int recNo)
		{
			return DbRecords.Record<UserRecord>(connString, userMap, "SELECT * FROM Users WHERE RecNo=@RecNo", "@RecNo", recNo);
		}

		/// <summary>The record of the principal user an address (user@domain, or a user of _Default) stands for.</summary>
		public static UserRecord GetUserRecordByAddress(string connString, string address)
		{
			// Aliases are followed, so an alias' address yields its owner's record, while an
			// address whose domain has no group yields null.
			string userName = "", domainGroup = "";
			int recNo = -1;
			GetUserNameDomainGroupAndRecNo(connString, address, ref userName, ref domainGroup, ref recNo);
			// recNo stays -1 when the domain has no group or no such user. If an alias' owner is
			// missing, GetPrincipalUserRecNo hands back recNo itself, so the alias' own record is
			// returned.
			return recNo == -1 ? null : GetUserRecord(connString, GetPrincipalUserRecNo(connString, recNo));
		}

		/// <summary>
		/// Callers treat -1 as no such user.
		/// </summary>
		public static int GetUserRecNo(string connString, string userName, string domainGroup)
		{
			return DbRecords.ToInt(DbRecords.Scalar(connString,
				"SELECT RecNo FROM Users WHERE UPPER(UserName)=@UserName AND UPPER(DomainGroup)=@DomainGroup",
				"@UserName", (userName ?? "").Trim().ToUpper(), "@DomainGroup", (domainGroup ?? "").Trim().ToUpper()));
		}

		/// <summary>
		/// Runs the synchronous query on a thread-pool thread; each ...Async wrapper here works the
		/// same way.
		/// </summary>
		public static Task<int> GetUserRecNoAsync(string connString, string userName, string domainGroup)
		{
			return Task.Run(() => GetUserRecNo(connString, userName, domainGroup));
		}

		public static bool UserExists(string connString, int recNo)
		{
			return DbRecords.Scalar(connString, "SELECT RecNo FROM Users WHERE RecNo=@RecNo", "@RecNo", recNo) != null;
		}

		/// <summary>
		/// A null or empty id returns -1 before any query, so it never matches rows whose
		/// CalendarId is blank.
		/// </summary>
		public static int GetUserRecNoByCalendarId(string connString, string calendarId)
		{
			if (string.IsNullOrEmpty(calendarId))
				return -1;
			return DbRecords.ToInt(DbRecords.Scalar(connString, "SELECT RecNo FROM Users WHERE CalendarId=@CalendarId", "@CalendarId", calendarId));
		}

		/// <summary>Splits an address into user name and domain group (the domain's group, or _Default for a bare name) and finds the user.</summary>
		public static void GetUserNameDomainGroupAndRecNo(string connString, string address, ref string userName, ref string domainGroup, ref int recNo)
		{
			string domain = StringUtils.PickDomain(address ?? "");
			userName = StringUtils.PickUserName(address ?? "");
			domainGroup = DomainsAndGroups.GetDomainGroupByDomainName(connString, domain);
			// An empty group, as for an unknown domain, leaves recNo at -1 without querying Users.
			recNo = string.IsNullOrEmpty(domainGroup) ? -1 : GetUserRecNo(connString, userName, domainGroup);
		}

		public static void GetUserFolderInfo(string connString, int recNo, ref string userName, ref string domainGroup)
		{
			// When recNo is not found, userName and domainGroup keep the caller's values.
			UserRecord ur = GetUserRecord(connString, recNo);
			if (ur != null)
			{
				userName = ur.UserName;
				domainGroup = ur.DomainGroup;
			}
		}

		public static string GetUserFolder(IServerSettings settings, int recNo)
		{
			UserRecord ur = GetUserRecord(settings.ConnectionString, recNo);
			if (ur == null)
				return null;
			// InsertUser, DeleteUser and MoveUserToDomainGroup use the same layout of users root,
			// group and name; an unknown recNo returns null rather than a path.
			return StringUtils.NormalizePath(settings.UsersPath + "/" + ur.DomainGroup + "/" + ur.UserName + "/", false);
		}

		/// <summary>The principal (non-alias) user name; the name itself when no such user exists and returnNameIfNotFound is set, else "".</summary>
		public static string GetPrincipalUserName(string connString, string userName, string domainGroup, bool returnNameIfNotFound)
		{
			UserRecord ur = GetUserRecord(connString, userName, domainGroup);
			if (ur == null)
				return returnNameIfNotFound ? userName : "";
			// An alias answers with its owner's name without checking that the owner exists.
			return ur.AliasOf != "" ? ur.AliasOf : ur.UserName;
		}

		public static Task<string> GetPrincipalUserNameAsync(string connString, string userName, string domainGroup, bool returnNameIfNotFound)
		{
			return Task.Run(() => GetPrincipalUserName(connString, userName, domainGroup, returnNameIfNotFound));
		}

		/// <summary>The address of the principal user behind an address (an alias' address becomes its owner's).</summary>
		public static string GetPrincipalUserAddress(string connString, string address)
		{
			string domain = StringUtils.PickDomain(address ?? "");
			string domainGroup = DomainsAndGroups.GetDomainGroupByDomainName(connString, domain);
			// An address whose domain has no group is returned unchanged. Otherwise the local part
			// becomes the principal's name (an unknown name is kept, since returnNameIfNotFound is
			// true), and a bare name stays bare.
			if (string.IsNullOrEmpty(domainGroup))
				return address;
			string principal = GetPrincipalUserName(connString, StringUtils.PickUserName(address), domainGroup, true);
			return domain == "" ? principal : principal + "@" + domain;
		}

		public static int GetPrincipalUserRecNo(string connString, int recNo)
		{
			UserRecord ur = GetUserRecord(connString, recNo);
			// Only one step is followed, because the owner's own AliasOf is not read; a missing
			// owner leaves the original recNo.
			if (ur == null || ur.AliasOf == "")
				return recNo;
			int principal = GetUserRecNo(connString, ur.AliasOf, ur.DomainGroup);
			return principal == -1 ? recNo : principal;
		}

		/// <summary>The address of a user: its name at the first domain of its domain group.</summary>
		public static string GetUserAddress(string connString, UserRecord userRecord)
		{
			List<string> domains = DomainsAndGroups.GetDomainsByDomainGroup(connString, userRecord.DomainGroup);
			// Uses the first domain in the order GetDomainsByDomainGroup returns; a group with no
			// domains gives the bare user name.
			return domains.Count > 0 ? userRecord.UserName + "@" + domains[0] : userRecord.UserName;
		}

		public static List<string> GetAllUserAddresses(string connString)
		{
			List<string> addresses = new List<string>();
			// Runs one domain query per user on top of the user query.
			foreach (UserRecord ur in DbRecords.Records<UserRecord>(connString, userMap, "SELECT * FROM Users ORDER BY DomainGroup,UserName"))
				addresses.Add(GetUserAddress(connString, ur));
			return addresses;
		}

		public static Task<List<string>> GetAllUserAddressesAsync(string connString)
		{
			return Task.Run(() => GetAllUserAddresses(connString));
		}

		/// <summary>All user names of a domain group, aliases included.</summary>
		public static List<string> GetUserNamesForDomainGroup(string connString, string domainGroup)
		{
			// Aliases are included here, unlike GetPrincipalUsers.
			return DbRecords.Strings(connString, "SELECT UserName FROM Users WHERE UPPER(DomainGroup)=@DomainGroup ORDER BY UserName",
				"@DomainGroup", (domainGroup ?? "").Trim().ToUpper());
		}

		public static Task<List<string>> GetUserNamesForDomainGroupAsync(string connString, string domainGroup)
		{
			return Task.Run(() => GetUserNamesForDomainGroup(connString, domainGroup));
		}

		/// <summary>The user names of a domain group that are not aliases.</summary>
		public static List<string> GetPrincipalUsers(string connString, string domainGroup)
		{
			// Loads full records only to read AliasOf; users with an empty AliasOf are the ones
			// kept.
			List<string> names = new List<string>();
			foreach (UserRecord ur in DbRecords.Records<UserRecord>(connString, userMap,
				"SELECT * FROM Users WHERE UPPER(DomainGroup)=@DomainGroup ORDER BY UserName", "@DomainGroup", (domainGroup ?? "").Trim().ToUpper()))
				if (ur.AliasOf == "")
					names.Add(ur.UserName);
			return names;
		}

		public static Task<List<string>> GetPrincipalUsersAsync(string connString, string domainGroup)
		{
			return Task.Run(() => GetPrincipalUsers(connString, domainGroup));
		}

		public static int TotalUsers(string connString)
		{
			// Counts principals across all groups, treating a NULL AliasOf like an empty one.
			return DbRecords.ToInt(DbRecords.Scalar(connString, "SELECT COUNT(*) FROM Users WHERE AliasOf='' OR AliasOf IS NULL"), 0);
		}

		public static bool GetUseJunkFolder(string connString, string userName, string domainGroup)
		{
			UserRecord ur = GetUserRecord(connString, userName, domainGroup);
			// An unknown user counts as not using a junk folder.
			return ur != null && ur.UseJunkFolder;
		}

		/// <summary>Mailbox size limit of the user in MB (0 = none).</summary>
		public static int GetQuota(string connString, string userName, string domainGroup)
		{
			UserRecord ur = GetUserRecord(connString, userName, domainGroup);
			return ur == null ? 0 : ur.MailboxSize;
		}

		/// <summary>Counts the bytes in the user's mailbox folders and keeps the result in Users.Usage; -1 when the user or its folder is missing.</summary>
		public static long GetUsageForUser(string connString, string userName, string domainGroup)
		{
			int recNo = GetUserRecNo(connString, userName, domainGroup);
			// The users root is read from a new XmlServerSettings instance. Both the user row and
			// the folder must exist; otherwise -1 is returned and Usage is left untouched.
			string userRoot = StringUtils.NormalizePath(new XmlServerSettings(true).UsersPath + "/" + domainGroup + "/" + userName + "/", false);
			if (recNo == -1 || !Directory.Exists(userRoot))
				return -1;
			long usage = Mailboxes.GetTotalBytesForUser(connString, userRoot);
			// Stores the byte total in Usage together with the time of this calculation.
			DbRecords.Execute(connString, "UPDATE Users SET Usage=@Usage,LastUsageCalculation=@Now WHERE RecNo=@RecNo",
				"@Usage", usage, "@Now", DateTime.Now, "@RecNo", recNo);
			return usage;
		}

		/// <summary>Counts one more RCPT TO for the user today; true when the day's allowance (MaxRcptTo) is used up.</summary>
		public static bool RcptToCountExceeded(string connString, UserRecord userRecord)
		{
			// Holding the lock makes the read, the compare and the increment one step, so two
			// recipients cannot both take the last slot.
			lock (theLock)
			{
				// Reads the row fresh, so counts made through other copies of the record are seen;
				// the passed record is the fallback when the row is gone.
				UserRecord ur = GetUserRecord(connString, userRecord.RecNo) ?? userRecord;
				// A count from an earlier day restarts at 0. Example: with MaxRcptTo 100 and 99
				// counted today, 99 < 100, so the count becomes 100 and false is returned. The
				// next call sees 100 >= 100 and returns true without writing.
				int count = ur.RcptToDate.Date == DateTime.Today ? ur.ActualRcptTo : 0;
				// A MaxRcptTo of 0 or less means no limit, but the count is still kept.
				if (ur.MaxRcptTo > 0 && count >= ur.MaxRcptTo)
					return true;
				count++;
				DbRecords.Execute(connString, "UPDATE Users SET ActualRcptTo=@ActualRcptTo,RcptToDate=@RcptToDate WHERE RecNo=@RecNo",
					"@ActualRcptTo", count, "@RcptToDate", DateTime.Today, "@RecNo", userRecord.RecNo);
				// Updates the caller's record as well, so it mirrors the row just written.
				userRecord.ActualRcptTo = count;
				userRecord.RcptToDate = DateTime.Today;
				return false;
			}
		}

		#endregion

		#region Insert, update, delete

		public static void InsertUser(string connString, string usersRoot, UserRecord userRecord, IServerOptions options)
		{
			// The duplicate check, the group limit check, the insert and the folder creation all
			// run under the lock, so two inserts of the same name cannot both pass the check.
			lock (theLock)
			{
				if (GetUserRecNo(connString, userRecord.UserName, userRecord.DomainGroup) != -1)
					throw new Exception(string.Format("User {0} already exists in the domain group {1}", userRecord.UserName, userRecord.DomainGroup));
				using (DbConnection conn = DbRecords.Open(connString))
				{
					// Only principals count toward the group's limit, and aliases are never
					// refused by it. Example: a limit of 10 with 10 principals already present
					// throws.
					if (userRecord.AliasOf == "")
					{
						int maxUsers = DomainsAndGroups.GetMaxUsersForDomainGroup(conn, userRecord.DomainGroup);
						if (GetPrincipalUsers(connString, userRecord.DomainGroup).Count >= maxUsers)
							throw new Exception(string.Format("Domain group {0} cannot hold more than {1} users", userRecord.DomainGroup, maxUsers));
					}
					// The record's Password is replaced by its stored form only for the insert and
					// restored in finally, so the caller keeps the clear text even when the insert
					// throws; an alias stores an empty password.
					string storedPassword = userRecord.Password;
					userRecord.Password = userRecord.AliasOf != "" ? "" : MakePassword(connString, storedPassword, options);
					userRecord.CreationDate = DateTime.Now;
					userRecord.LastPasswordChangedDate = DateTime.Now;
					try
					{
						// Writes every column in userColumns, so the record must carry values for
						// all of them.
						using (DbCommand cmd = DbRecords.Command(conn, DbRecords.InsertSql("Users", userColumns)))
						{
							DbRecords.AddParameters(cmd, userRecord, userColumns, userMap);
							cmd.ExecuteNonQuery();
						}
					}
					finally
					{
						userRecord.Password = storedPassword;
					}
				}
				// RecNo is read back by name because the insert does not return it.
				userRecord.RecNo = GetUserRecNo(connString, userRecord.UserName, userRecord.DomainGroup);
				// Aliases get no folders. A principal gets users root, group, name and INBOX
				// created on disk and registered as a mailbox.
				if (userRecord.AliasOf == "")
				{
					string inbox = StringUtils.NormalizePath(usersRoot + "/" + userRecord.DomainGroup + "/" + userRecord.UserName + "/INBOX/", false);
					Directory.CreateDirectory(inbox);
					Mailboxes.CreateMailbox(connString, inbox);
				}
			}
		}

		public static Task InsertUserAsync(string connString, string usersRoot, UserRecord userRecord, IServerOptions options)
		{
			return Task.Run(() => InsertUser(connString, usersRoot, userRecord, options));
		}

		/// <summary>Writes the record back. A blank password, or the stored one, leaves the password as it is.</summary>
		public static void UpdateUser(string connString, UserRecord userRecord, IServerOptions options)
		{
			lock (theLock)
			{
				// A password counts as new only when it is non-blank, differs from the stored
				// column and the user is not an alias. Sending back the stored hash from an
				// earlier read therefore leaves the password as it is.
				string stored = GetRawPasswordForUser(connString, userRecord.RecNo);
				bool newPassword = userRecord.Password != "" && userRecord.Password != stored && userRecord.AliasOf == "";
				// Without a new password, Password is left out of the UPDATE. With one, Password
				// and LastPasswordChangedDate are moved to the end of the column list.
				List<string> columns = new List<string>(userColumns);
				columns.Remove("Password");
				if (newPassword)
				{
					columns.Remove("LastPasswordChangedDate");
					columns.Add("Password");
					columns.Add("LastPasswordChangedDate");
				}
				// The caller's values are saved here so that finally can put them back after the
				// write.
				string storedPassword = userRecord.Password;
				DateTime changed = userRecord.LastPasswordChangedDate;
				if (newPassword)
				{
					userRecord.Password = MakePassword(connString, storedPassword, options);
					userRecord.LastPasswordChangedDate = DateTime.Now;
				}
				try
				{
					using (DbConnection conn = DbRecords.Open(connString))
					using (DbCommand cmd = DbRecords.Command(conn, DbRecords.UpdateSql("Users", columns, "RecNo=@RecNo")))
					{
						DbRecords.AddParameters(cmd, userRecord, columns, userMap);
						// @RecNo is added after the column parameters because the WHERE clause
						// uses it.
						DbUtils.AddParameter(cmd, "@RecNo", userRecord.RecNo);
						cmd.ExecuteNonQuery();
					}
				}
				finally
				{
					// The caller keeps the clear text. LastPasswordChangedDate is rolled back only
					// when no new password was stored, so after a change it holds the new time.
					userRecord.Password = storedPassword;
					if (!newPassword)
						userRecord.LastPasswordChangedDate = changed;
				}
			}
		}

		public static Task UpdateUserAsync(string connString, UserRecord userRecord, IServerOptions options)
		{
			return Task.Run(() => UpdateUser(connString, userRecord, options));
		}

		public static void UpdateLoginInfo(string connString, int recNo, string protocol, string ipAddress)
		{
			// One timestamp fills both the last-login and the last-activity columns.
			DbRecords.Execute(connString,
				"UPDATE Users SET LastLoginDateTime=@Now,LastLoginProtocol=@Protocol,LastLoginIPAddress=@IPAddress,LastActivityDate=@Now WHERE RecNo=@RecNo",
				"@Now", DateTime.Now, "@Protocol", protocol, "@IPAddress", ipAddress, "@RecNo", recNo);
		}

		public static void UpdateLoginInfo(string connString, string userName, string domainGroup, DateTime dateTime, string protocol, string ipAddress)
		{
			// Unlike most lookups here, the names are not trimmed, and neither may be null because
			// ToUpper is called on them directly.
			DbRecords.Execute(connString,
				"UPDATE Users SET LastLoginDateTime=@Date,LastLoginProtocol=@Protocol,LastLoginIPAddress=@IPAddress,LastActivityDate=@Date WHERE UPPER(UserName)=@UserName AND UPPER(DomainGroup)=@DomainGroup",
				"@Date", dateTime, "@Protocol", protocol, "@IPAddress", ipAddress, "@UserName", userName.ToUpper(), "@DomainGroup", domainGroup.ToUpper());
		}

		/// <summary>Deletes the user with its aliases, contacts, statistics and mailbox folders.</summary>
		public static void DeleteUser(string connString, string usersRoot, int recNo)
		{
			// An unknown recNo does nothing.
			UserRecord ur = GetUserRecord(connString, recNo);
			if (ur != null)
				DeleteUser(connString, usersRoot, ur);
		}

		private static void DeleteUser(string connString, string usersRoot, UserRecord ur)
		{
			lock (theLock)
			{
				using (DbConnection conn = DbRecords.Open(connString))
				{
					// The user row is deleted first; for an alias the method stops there and
					// leaves its owner's data alone.
					using (DbCommand cmd = DbRecords.Command(conn, "DELETE FROM Users WHERE RecNo=@RecNo", "@RecNo", ur.RecNo))
						cmd.ExecuteNonQuery();
					if (ur.AliasOf != "")
						return;
					// A principal's aliases in the same group go with it, followed by its contacts
					// and statistics.
					using (DbCommand cmd = DbRecords.Command(conn, "DELETE FROM Users WHERE UPPER(AliasOf)=@UserName AND UPPER(DomainGroup)=@DomainGroup",
						"@UserName", ur.UserName.ToUpper(), "@DomainGroup", ur.DomainGroup.ToUpper()))
						cmd.ExecuteNonQuery();
					using (DbCommand cmd = DbRecords.Command(conn, "DELETE FROM Contacts WHERE UserNo=@RecNo", "@RecNo", ur.RecNo))
						cmd.ExecuteNonQuery();
					using (DbCommand cmd = DbRecords.Command(conn, "DELETE FROM UserStats WHERE UserRecNo=@RecNo", "@RecNo", ur.RecNo))
						cmd.ExecuteNonQuery();
				}
				string userRoot = StringUtils.NormalizePath(usersRoot + "/" + ur.DomainGroup + "/" + ur.UserName + "/", false);
				if (Directory.Exists(userRoot))
				{
					// Each subfolder at any depth is dropped as a mailbox before the whole tree is
					// wiped from disk; the root folder itself is not passed to DropMailbox.
					foreach (string folder in Directory.GetDirectories(userRoot, "*", SearchOption.AllDirectories))
						Mailboxes.DropMailbox(connString, StringUtils.NormalizePath(folder + "/", false));
					IOUtils.WipeDirectory(userRoot);
				}
			}
		}

		public static Task DeleteUserAsync(string connString, string usersRoot, string userName, string domainGroup)
		{
			return Task.Run(() =>
			{
				UserRecord ur = GetUserRecord(connString, userName, domainGroup);
				if (ur != null)
					DeleteUser(connString, usersRoot, ur);
			});
		}

		/// <summary>Moves a user (and its aliases) with its mailbox folders to another domain group.</summary>
		public static void MoveUserToDomainGroup(string connString, string usersRoot, string userName, string domainGroup, string newDomainGroup)
		{
			lock (theLock)
			{
				// Both checks come before any write: the user must exist in the old group, and the
				// name must be free in the new one.
				UserRecord ur = GetUserRecord(connString, userName, domainGroup);
				if (ur == null)
					throw new Exception(string.Format("User {0} does not exist in the domain group {1}", userName, domainGroup));
				if (GetUserRecNo(connString, userName, newDomainGroup) != -1)
					throw new Exception(string.Format("User {0} already exists in the domain group {1}", userName, newDomainGroup));
				// Moves the user and every alias of it in the old group in one statement.
				DbRecords.Execute(connString,
					"UPDATE Users SET DomainGroup=@NewDomainGroup WHERE UPPER(DomainGroup)=@DomainGroup AND (UPPER(UserName)=@UserName OR UPPER(AliasOf)=@UserName)",
					"@NewDomainGroup", newDomainGroup, "@DomainGroup", domainGroup.ToUpper(), "@UserName", ur.UserName.ToUpper());
				// An alias has no folders or mailbox keys of its own, so it stops after the row
				// update.
				if (ur.AliasOf != "")
					return;
				// Keys look like _group_user.... The second list holds the keys of the users still
				// in the old group, since the query runs after the move. A user such as
				// "bob_smith" whose key extends "_sales_bob" past an underscore is in that list,
				// so its keys are skipped when "bob" moves.
				RenameMailboxIds(connString, MailboxIdPart(domainGroup) + MailboxIdPart(ur.UserName), MailboxIdPart(newDomainGroup) + MailboxIdPart(ur.UserName),
					DbRecords.Strings(connString, "SELECT UserName FROM Users WHERE UPPER(DomainGroup)=@DomainGroup", "@DomainGroup", domainGroup.ToUpper()).ConvertAll(user => MailboxIdPart(domainGroup) + MailboxIdPart(user)));
				string oldRoot = StringUtils.NormalizePath(usersRoot + "/" + domainGroup + "/" + ur.UserName + "/", false);
				string newRoot = StringUtils.NormalizePath(usersRoot + "/" + newDomainGroup + "/" + ur.UserName + "/", false);
				// The folder is moved only if it exists, and the new group folder is created first
				// so the rename has a parent.
				if (Directory.Exists(oldRoot))
				{
					Directory.CreateDirectory(StringUtils.NormalizePath(usersRoot + "/" + newDomainGroup + "/", false));
					IOUtils.RenameDirectory(oldRoot, newRoot);
				}
			}
		}

		/// <summary>Follows a domain group's new name in the users, distribution lists and mailbox keys.</summary>
		public static Task DomainGroupRenamedAsync(string connString, string oldDomainGroup, string newDomainGroup)
		{
			return Task.Run(() =>
			{
				lock (theLock)
				{
					// DomainGroup is matched exactly here, not upper-cased as in the lookups.
					DbRecords.Execute(connString, "UPDATE Users SET DomainGroup=@NewDomainGroup WHERE DomainGroup=@OldDomainGroup",
						"@NewDomainGroup", newDomainGroup, "@OldDomainGroup", oldDomainGroup);
					DbRecords.Execute(connString, "UPDATE DistribLists SET DomainGroup=@NewDomainGroup WHERE DomainGroup=@OldDomainGroup",
						"@NewDomainGroup", newDomainGroup, "@OldDomainGroup", oldDomainGroup);
					// The other groups are passed so that a group like "sales eu" (key _sales_eu)
					// keeps its keys when "sales" is renamed; the new name itself is excluded from
					// that list.
					RenameMailboxIds(connString, MailboxIdPart(oldDomainGroup), MailboxIdPart(newDomainGroup),
						DbRecords.Strings(connString, "SELECT DomainGroup FROM DomainGroups WHERE DomainGroup<>@NewDomainGroup", "@NewDomainGroup", newDomainGroup).ConvertAll(MailboxIdPart));
				}
			});
		}

		// One folder level of a mailbox key as Mailboxes.MakeMailboxId builds it
		private static string MailboxIdPart(string name)
		{
			// Example: " Sales Team" gives "_sales_team".
			return "_" + name.ToLower().Trim().Replace(' ', '_');
		}

		// others: the keys of the other users or groups beside it, whose keys may begin with oldPrefix + "_" as well
		private static void RenameMailboxIds(string connString, string oldPrefix, string newPrefix, List<string> others)
		{
			List<string> ids = DbRecords.Strings(connString, "SELECT MailboxID FROM MailboxInfo");
			foreach (string id in ids)
			{
				// && binds tighter than ||, so a key is skipped when it neither equals oldPrefix
				// nor continues it with "_", or when it falls under one of the others. Thus
				// "_sales" does not catch "_salesforce".
				if (id != oldPrefix && !id.StartsWith(oldPrefix + "_") || others.Exists(other => other.StartsWith(oldPrefix + "_") && (id + "_").StartsWith(other + "_")))
					continue;
				// Only the prefix is replaced: "_sales_bob_inbox" with oldPrefix "_sales" becomes
				// newPrefix + "_bob_inbox". The same key is then changed in MailboxInfo and in
				// MailboxData.
				string newId = newPrefix + id.Substring(oldPrefix.Length);
				DbRecords.Execute(connString, "UPDATE MailboxInfo SET MailboxID=@NewID WHERE MailboxID=@OldID", "@NewID", newId, "@OldID", id);
				DbRecords.Execute(connString, "UPDATE MailboxData SET MailboxID=@NewID WHERE MailboxID=@OldID", "@NewID", newId, "@OldID", id);
			}
		}

		/// <summary>Drops the messages waiting in the user's auto-whitelisting queue.</summary>
		public static void WipeWhitelistQueue(IServerSettings settings, string userName, string domainGroup)
		{
			// Acts only when the queue folder exists under the user's root.
			string queue = StringUtils.NormalizePath(settings.UsersPath + "/" + domainGroup + "/" + userName + "/WhitelistQueue/", false);
			if (Directory.Exists(queue))
				Mailboxes.DropMailbox(settings.ConnectionString, queue);
		}

		#endregion

		#region Default user

		public static DefaultUserRecord GetDefaultUserRecord(string connString)
		{
			// A missing Default profile row gives a fresh DefaultUserRecord rather than null.
			return DbRecords.Record<DefaultUserRecord>(connString, null, "SELECT * FROM DefaultUser WHERE ProfileName='Default'")
				?? new DefaultUserRecord();
		}

		public static Task<DefaultUserRecord> GetDefaultUserRecordAsync(string connString)
		{
			return Task.Run(() => GetDefaultUserRecord(connString));
		}

		public static void UpdateDefaultUserRecord(string connString, DefaultUserRecord defaultUserRecord)
		{
			lock (theLock)
			{
				// Updates the Default row when it exists, else inserts one.
				bool exists = DbRecords.Scalar(connString, "SELECT RecNo FROM DefaultUser WHERE ProfileName='Default'") != null;
				List<string> columns = new List<string>(defaultUserColumns);
				// The insert text is edited by string replacement to put ProfileName = 'Default'
				// first. This relies on InsertSql producing "INSERT INTO DefaultUser (" and
				// "VALUES (" exactly.
				string sql = exists ? DbRecords.UpdateSql("DefaultUser", columns, "ProfileName='Default'")
					: DbRecords.InsertSql("DefaultUser", columns).Replace("INSERT INTO DefaultUser (", "INSERT INTO DefaultUser (ProfileName,").Replace("VALUES (", "VALUES ('Default',");
				using (DbConnection conn = DbRecords.Open(connString))
				using (DbCommand cmd = DbRecords.Command(conn, sql))
				{
					DbRecords.AddParameters(cmd, defaultUserRecord, columns, null);
					cmd.ExecuteNonQuery();
				}
			}
		}

		#endregion

		#region Passwords

		/// <summary>Checks a user name (or address) and password; a bare name is looked up in the given (else _Default) domain group.</summary>
		public static bool Authenticate(string connString, string userName, string password, ref int userId, ref string domainGroup)
		{
			// The password is checked against the principal's row, so an alias logs in with its
			// owner's password, yet userId reports the alias' own RecNo.
			UserRecord ur = FindLoginUser(connString, userName, ref domainGroup);
			if (ur == null || !PasswordMatches(PrincipalOf(connString, ur).Password, password))
				return false;
			userId = ur.RecNo;
			return true;
		}

		public static bool Authenticate(string connString, string address, string password)
		{
			int userId = -1;
			string domainGroup = "";
			return Authenticate(connString, address, password, ref userId, ref domainGroup);
		}

		public static bool Authenticate(string connString, string userName, string domainGroup, string password)
		{
			// The group must be given here: there is no address split and no _Default fallback.
			UserRecord ur = GetUserRecord(connString, userName, domainGroup);
			return ur != null && PasswordMatches(PrincipalOf(connString, ur).Password, password);
		}

		/// <summary>APOP: digest = MD5(banner + secret).</summary>
		public static bool AuthenticateWithMD5(string connString, string userName, string digest, string banner, ref int userId, ref string domainGroup)
		{
			// A user without a usable secret, such as a hashed password with an empty MD5Secret,
			// fails before any hashing.
			UserRecord ur = FindLoginUser(connString, userName, ref domainGroup);
			string secret = ur == null ? null : SharedSecret(PrincipalOf(connString, ur));
			if (string.IsNullOrEmpty(secret))
				return false;
			// The digest is compared as lowercase hex, ignoring case, after trimming; a null
			// digest becomes "".
			using (MD5 md5 = MD5.Create())
				if (string.Compare(ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(banner + secret))), (digest ?? "").Trim(), true) != 0)
					return false;
			userId = ur.RecNo;
			return true;
		}

		/// <summary>CRAM-MD5: challenge answer = HMAC-MD5(secret, timestamp).</summary>
		public static bool AuthenticateWithHMAC(string connString, string userName, string answer, string timestamp, out int userId, ref string domainGroup)
		{
			// Set first because it is an out parameter and every return path must assign it.
			userId = -1;
			UserRecord ur = FindLoginUser(connString, userName, ref domainGroup);
			string secret = ur == null ? null : SharedSecret(PrincipalOf(connString, ur));
			if (string.IsNullOrEmpty(secret))
				return false;
			// The secret is the HMAC key and the timestamp is the message; the answer is compared
			// the same way as the APOP digest.
			using (HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(secret)))
				if (string.Compare(ToHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(timestamp))), (answer ?? "").Trim(), true) != 0)
					return false;
			userId = ur.RecNo;
			return true;
		}

		/// <summary>Throws when the password does not meet the server's password rules.</summary>
		public static void ValidatePassword(string connString, string password, IServerOptions options)
		{
			// Only the options' minimum length and required characters decide.
			Security.VerifyPassword(password, options.PwdMinLength, options.PwdRequiredChars);
		}

		/// <summary>The form a password is stored in: a salted PBKDF2 hash when the server hashes passwords, else the password.</summary>
		public static string MakePassword(string connString, string password, IServerOptions options)
		{
			// An empty password, missing options or hashing turned off return the text as given
			// (null becomes ""), so an empty password is never hashed.
			if (string.IsNullOrEmpty(password) || options == null || !options.HashPasswords)
				return password ?? "";
			// Layout: 16 random salt bytes followed by the 32-byte PBKDF2 output of 10000
			// iterations (the Rfc2898DeriveBytes default HMAC-SHA1). The 48 bytes give 64 base64
			// characters after the prefix, and PasswordMatches reads the same layout back.
			byte[] salt = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(salt);
			byte[] hash;
			using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, 10000))
				hash = kdf.GetBytes(32);
			byte[] all = new byte[48];
			Buffer.BlockCopy(salt, 0, all, 0, 16);
			Buffer.BlockCopy(hash, 0, all, 16, 32);
			return HashPrefix + Convert.ToBase64String(all);
		}

		/// <summary>The password column as stored (hashed or not), for backups.</summary>
		public static string GetRawPasswordForUser(string connString, int recNo)
		{
			object o = DbRecords.Scalar(connString, "SELECT Password FROM Users WHERE RecNo=@RecNo", "@RecNo", recNo);
			// Trimmed; a missing user gives "".
			return o == null ? "" : Convert.ToString(o).Trim();
		}

		/// <summary>Writes the password column as given (a stored form taken from a backup).</summary>
		public static void SetRowPasswordForUser(string connString, int recNo, string password)
		{
			// No hashing is done here, so clear text passed in is stored as clear text, which
			// PasswordMatches still accepts.
			DbRecords.Execute(connString, "UPDATE Users SET Password=@Password WHERE RecNo=@RecNo", "@Password", password, "@RecNo", recNo);
		}

		private static UserRecord FindLoginUser(string connString, string userName, ref string domainGroup)
		{
			if (string.IsNullOrEmpty(userName))
				return null;
			// A name with "@" takes its group from the domain and ignores the passed domainGroup.
			// A bare name uses domainGroup, or _Default when that is empty.
			string group = userName.Contains("@")
				? DomainsAndGroups.GetDomainGroupByDomainName(connString, StringUtils.PickDomain(userName))
				: (string.IsNullOrEmpty(domainGroup) ? "_Default" : domainGroup);
			if (string.IsNullOrEmpty(group))
				return null;
			UserRecord ur = GetUserRecord(connString, StringUtils.PickUserName(userName), group);
			// On success domainGroup is overwritten with the user's stored group; on failure it is
			// left as it was.
			if (ur != null)
				domainGroup = ur.DomainGroup;
			return ur;
		}

		private static UserRecord PrincipalOf(string connString, UserRecord ur)
		{
			if (ur.AliasOf == "")
				return ur;
			// If an alias' owner is missing, the alias' own row is used, and its password was
			// stored empty by InsertUser, so such a login fails.
			return GetUserRecord(connString, ur.AliasOf, ur.DomainGroup) ?? ur;
		}

		// Secret for challenge logins: the password when it is kept as it is, else the user's MD5Secret
		private static string SharedSecret(UserRecord ur)
		{
			// A hashed password cannot feed APOP or CRAM-MD5, so those logins use MD5Secret; a
			// plain password is used directly.
			return ur.Password.StartsWith(HashPrefix) ? ur.MD5Secret : ur.Password;
		}

		private static bool PasswordMatches(string stored, string password)
		{
			// An empty stored password never matches, so an account without a password cannot log
			// in this way.
			if (string.IsNullOrEmpty(stored) || password == null)
				return false;
			if (!stored.StartsWith(HashPrefix))
				return string.CompareOrdinal(stored, password) == 0;
			byte[] all;
			// A malformed base64 tail, or a decoded length other than 48, means no match rather
			// than an exception.
			try
			{
				all = Convert.FromBase64String(stored.Substring(HashPrefix.Length));
			}
			catch (FormatException)
			{
				return false;
			}
			if (all.Length != 48)
				return false;
			byte[] salt = new byte[16];
			Buffer.BlockCopy(all, 0, salt, 0, 16);
			byte[] hash;
			using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, 10000))
				hash = kdf.GetBytes(32);
			// All 32 bytes are compared and the differences OR-ed together, so the loop runs the
			// same length whether the first or the last byte differs.
			int diff = 0;
			for (int i = 0; i < 32; i++)
				diff |= hash[i] ^ all[16 + i];
			return diff == 0;
		}

		private static string ToHex(byte[] bytes)
		{
			// Two lowercase hex digits per byte, so bytes 0x0A and 0xFF give "0aff".
			StringBuilder sb = new StringBuilder();
			foreach (byte b in bytes)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		#endregion
	}
}
