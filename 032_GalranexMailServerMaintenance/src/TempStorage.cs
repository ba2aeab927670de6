/*
 * Writes the mail server's database contents into one indented XML file rooted at MSRebuildData,
 * and reads individual records back out of such a file. The content covers domain groups with
 * their domains and DomainKeys settings, users with contacts, distribution lists, mailbags and the
 * delivery queue. Export starts at FromDbToXml, which walks the domain groups and hands each
 * record to a writer; every writer queries the database through the connection string of the
 * shared static serverSettings field. Each lookup on the read side reloads the whole file, walks
 * from the root into one section, picks a child by case-insensitive name and copies whichever
 * child elements exist into a new record. Element names written on export must match those the
 * readers select, or that field is silently dropped on reload.
 */
using System.Collections.Generic;
using Galranex.Delivery;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.DKIM;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using System;
using System.IO;
using System.Xml;


namespace Galranex.MailServer.Maintenance
{
	/// <summary>
	/// Exports server and domain settings to an XML file and loads them back from it
	/// </summary>
	internal class TempStorage
	{
		/// <summary>
		/// Вернуть узел групп доменов
		/// </summary>
		/// <param name="fileName">Имя файла с настройками</param>
		private static XmlNode GetDomainGroupsNode(string fileName)
		{
			// A new document is parsed on every call, so each public getter pays a full file load
			// and sees the file as it is at that moment; nothing is cached between calls.
			var doc = new XmlDocument();
			// With no resolver, Load does not fetch external DTDs or entities that the file refers
			// to.
			doc.XmlResolver = null;
			doc.Load(fileName);
			// The root element must be named MSRebuildData, as FromDbToXml writes it; any other
			// root gives null, and every group-based getter then returns null.
			var rootNode = doc.SelectSingleNode("MSRebuildData");
			if (rootNode == null)
				return null;
			return rootNode.SelectSingleNode("DomainGroups");
		}

		/// <summary>
		/// Вернуть данные о группе доменов из XML-файла
		/// </summary>
		/// <param name="fileName">Имя файла с настройками</param>
		/// <param name="domainGroup">Имя группы доменов</param>
		/// <returns>Данные о группе доменов из XML-файла</returns>
		public static DomainGroupRecord GetDomainGroupRecord(string fileName, string domainGroup)
		{
			// Resolution runs file, then DomainGroups section, then the group whose Name matches;
			// a miss at any step returns null instead of throwing.
			var dgNode = GetDomainGroupsNode(fileName);
			if (dgNode == null)
				return null;
			var node = GetDomainGroupNode(domainGroup, dgNode);
			if (node == null)
				return null;
			// Elements missing from the node leave the record's default values in place, so a
			// partial file still yields a record.
			var dg = new DomainGroupRecord();
			var temp = node.SelectSingleNode("Name");
			if (temp != null)
				dg.Name = temp.InnerText;

			temp = node.SelectSingleNode("CatchAllAccount");
			if (temp != null)
				dg.CatchAllAccount = temp.InnerText;

			temp = node.SelectSingleNode("BroadcastAccount");
			if (temp != null)
				dg.BroadcastAccount = temp.InnerText;

			temp = node.SelectSingleNode("Quota");
			// Convert.ToInt32 turns text such as "250" into 250; non-numeric text throws
			// FormatException and values beyond the int range throw OverflowException, and neither
			// is caught here.
			if (temp != null)
				dg.Quota = Convert.ToInt32(temp.InnerText);

			temp = node.SelectSingleNode("MaxUsers");
			if (temp != null)
				dg.MaxUsers = Convert.ToInt32(temp.InnerText);

			temp = node.SelectSingleNode("MaxDistribLists");
			if (temp != null)
				dg.MaxDistribLists = Convert.ToInt32(temp.InnerText);

			temp = node.SelectSingleNode("LocalHost");
			if (temp != null)
				dg.LocalHost = temp.InnerText;

			temp = node.SelectSingleNode("BindIp");
			if (temp != null)
				dg.BindIp = temp.InnerText;

			temp = node.SelectSingleNode("BouncesFrom");
			if (temp != null)
				dg.BouncesFrom = temp.InnerText;

			temp = node.SelectSingleNode("SmtpGreeting");
			if (temp != null)
				dg.SmtpGreeting = temp.InnerText;

			return dg;
		}

		/// <summary>
		/// Вернуть данные о почтовом ящике из XML-файла
		/// </summary>
		/// <param name="fileName">Имя файла с настройками</param>
		/// <param name="userName">Имя пользователя</param>
		/// <param name="domainGroup">Имя группы доменов</param>
		/// <returns>Пользовательские данные из XML-файла</returns>
		public static UserRecord GetUserRecord(string fileName, string userName, string domainGroup)
		{
			// The user is found in three steps: the groups section, then the matching group, then
			// the Users child whose UserName matches. Returning null at any step means "not in the
			// file", not an error.
			var dgNode = GetDomainGroupsNode(fileName);
			if (dgNode == null)
				return null;
			var node = GetDomainGroupNode(domainGroup, dgNode);
			if (node == null)
				return null;
			var userNode = GetUserRecordNode(userName, node);
			if (userNode == null)
				return null;

			// Every field is optional: a missing element leaves the UserRecord default, while a
			// present element with unparsable text throws.
			var user = new UserRecord();
			var un = userNode.SelectSingleNode("UserName");
			if (un != null)
				user.UserName = un.InnerText;
			un = userNode.SelectSingleNode("RealName");
			if (un != null)
				user.RealName = un.InnerText;
			un = userNode.SelectSingleNode("DomainGroup");
			if (un != null)
				user.DomainGroup = un.InnerText;
			un = userNode.SelectSingleNode("AliasOf");
			if (un != null)
				user.AliasOf = un.InnerText;
			un = userNode.SelectSingleNode("Password");
			// On export this element is filled from Users.GetRawPasswordForUser rather than from
			// the record, and the text is assigned here unchanged.
			if (un != null)
				user.Password = un.InnerText;
			un = userNode.SelectSingleNode("Disabled");
			// Convert.ToBoolean accepts "True" or "False" in any letter case, which matches the
			// output of bool.ToString on export; any other text throws FormatException.
			if (un != null)
				user.Disabled = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("MailboxSize");
			if (un != null)
				user.MailboxSize = Convert.ToInt32(un.InnerText);
			un = userNode.SelectSingleNode("MailboxUsage");
			if (un != null)
				user.MailboxUsage = Convert.ToInt32(un.InnerText);
			un = userNode.SelectSingleNode("ForwardAddress");
			if (un != null)
				user.ForwardAddress = un.InnerText;
			un = userNode.SelectSingleNode("KeepCopies");
			if (un != null)
				user.KeepCopies = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("RemoveAttachments");
			if (un != null)
				user.RemoveAttachments = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("SameAsLogin");
			if (un != null)
				user.SameAsLogin = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("ReturnAddress");
			if (un != null)
				user.ReturnAddress = un.InnerText;
			un = userNode.SelectSingleNode("SentItemsFolder");
			if (un != null)
				user.SentItemsFolder = un.InnerText;
			un = userNode.SelectSingleNode("DummyAccount");
			if (un != null)
				user.DummyAccount = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("NoPop3");
			if (un != null)
				user.NoPop3 = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("NoWeb");
			if (un != null)
				user.NoWeb = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("NoImap");
			if (un != null)
				user.NoImap = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("NoSmtp");
			if (un != null)
				user.NoSmtp = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("NoRss");
			if (un != null)
				user.NoRss = Convert.ToBoolean(un.InnerText);

			un = userNode.SelectSingleNode("LastLoginDateTime");
			// Parsing uses the current culture, as does the culture-dependent DateTime.ToString()
			// used on export. Reading must therefore run under a culture that can parse the text
			// the export produced.
			if (un != null)
				user.LastLoginDateTime = Convert.ToDateTime(un.InnerText);
			un = userNode.SelectSingleNode("LastLoginProtocol");
			if (un != null)
				user.LastLoginProtocol = un.InnerText;
			un = userNode.SelectSingleNode("LastLoginIPAddress");
			if (un != null)
				user.LastLoginIPAddress = un.InnerText;
			un = userNode.SelectSingleNode("AutoresponderEnabled");
			if (un != null)
				user.AutoresponderEnabled = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("AutoresponderSubject");
			if (un != null)
				user.AutoresponderSubject = un.InnerText;
			un = userNode.SelectSingleNode("AutoresponderBody");
			if (un != null)
				user.AutoresponderBody = un.InnerText;
			un = userNode.SelectSingleNode("AutoresponderEncoding");
			if (un != null)
				user.AutoresponderEncoding = Convert.ToInt32(un.InnerText);
			un = userNode.SelectSingleNode("AutoresponderCharset");
			if (un != null)
				user.AutoresponderCharset = un.InnerText;
			un = userNode.SelectSingleNode("AutoresponderHours");
			// The XML element is AutoresponderHours while the property is AutoResponderHours;
			// WriteUser uses the same element name, so the pair still round-trips.
			if (un != null)
				user.AutoResponderHours = Convert.ToInt32(un.InnerText);
			un = userNode.SelectSingleNode("WhiteList");
			if (un != null)
				user.WhiteList = un.InnerText;

			un = userNode.SelectSingleNode("ProviderUserKey");
			if (un != null)
				user.ProviderUserKey = un.InnerText;

			un = userNode.SelectSingleNode("LastActivityDate");
			if (un != null)
				user.LastActivityDate = Convert.ToDateTime(un.InnerText);
			un = userNode.SelectSingleNode("LastPasswordChangedDate");
			if (un != null)
				user.LastPasswordChangedDate = Convert.ToDateTime(un.InnerText);
			un = userNode.SelectSingleNode("CreationDate");
			if (un != null)
				user.CreationDate = Convert.ToDateTime(un.InnerText);
			un = userNode.SelectSingleNode("AlternateEmail");
			if (un != null)
				user.AlternateEmail = un.InnerText;
			un = userNode.SelectSingleNode("PageSize");
			if (un != null)
				user.PageSize = Convert.ToInt32(un.InnerText);
			un = userNode.SelectSingleNode("DefaultContentType");
			if (un != null)
				user.DefaultContentType = Convert.ToInt32(un.InnerText);
			un = userNode.SelectSingleNode("DefaultCharset");
			if (un != null)
				user.DefaultCharset = un.InnerText;
			un = userNode.SelectSingleNode("DefaultEncoding");
			if (un != null)
				user.DefaultEncoding = Convert.ToInt32(un.InnerText);
			un = userNode.SelectSingleNode("UseIFrame");
			if (un != null)
				user.UseIFrame = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("UseTrashFolder");
			if (un != null)
				user.UseTrashFolder = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("DisplayMsgCount");
			if (un != null)
				user.DisplayMsgCount = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("TextFiltersDisabled");
			if (un != null)
				user.TextFiltersDisabled = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("TextFilters");
			if (un != null)
				user.TextFilters = un.InnerText;
			un = userNode.SelectSingleNode("TextFiltersCaseSensitive");
			if (un != null)
				user.TextFiltersCaseSensitive = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("TextFiltersScanBodies");
			if (un != null)
				user.TextFiltersScanBodies = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("AttFiltersDisabled");
			if (un != null)
				user.AttFiltersDisabled = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("AttFilters");
			if (un != null)
				user.AttFilters = un.InnerText;
			un = userNode.SelectSingleNode("UseJunkFolder");
			if (un != null)
				user.UseJunkFolder = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("JunkFolderName");
			if (un != null)
				user.JunkFolderName = un.InnerText;
			un = userNode.SelectSingleNode("ServerAdmin");
			if (un != null)
				user.ServerAdmin = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("GroupAdmin");
			if (un != null)
				user.GroupAdmin = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("NoGreylisting");
			if (un != null)
				user.NoGreylisting = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("NoGlobalFiltering");
			if (un != null)
				user.NoGlobalFiltering = Convert.ToBoolean(un.InnerText);
			un = userNode.SelectSingleNode("InboxFolderName");
			if (un != null)
				user.InboxFolderName = un.InnerText;
			return user;
		}

		/// <summary>
		/// Вернуть данные о списке рассылке из XML-файла
		/// </summary>
		/// <param name="fileName">Имя файла с настройками</param>
		/// <param name="listName">Имя списка рассылки</param>
		/// <param name="domainGroup">Имя группы доменов</param>
		/// <returns>Данные о списке рассылки из XML-файла</returns>
		public static DistribListRecord GetDistribList(string fileName, string listName, string domainGroup)
		{
			// Follows the same file, group, list chain as GetUserRecord. A null result means the
			// group or the list was not found.
			var dgNode = GetDomainGroupsNode(fileName);
			if (dgNode == null)
				return null;
			var node = GetDomainGroupNode(domainGroup, dgNode);
			if (node == null)
				return null;
			// The list is found by its ListName child, compared without regard to case.
			var dlNode = GetDistribListNode(listName, node);
			if (dlNode == null)
				return null;

			// Only four fields are stored per list; Members stays one opaque string, copied as is
			// in both directions.
			var dl = new DistribListRecord();
			var temp = dlNode.SelectSingleNode("ListName");
			if (temp != null)
				dl.ListName = temp.InnerText;
			temp = dlNode.SelectSingleNode("DomainGroup");
			if (temp != null)
				dl.DomainGroup = temp.InnerText;
			temp = dlNode.SelectSingleNode("TrustedOnly");
			if (temp != null)
				dl.TrustedOnly = Convert.ToBoolean(temp.InnerText);
			temp = dlNode.SelectSingleNode("Members");
			if (temp != null)
				dl.Members = temp.InnerText;

			return dl;
		}

		/// <summary>
		/// Names of the distribution lists of a domain group in the XML file
		/// </summary>
		public static List<string> GetDistribListNames(string fileName, string domainGroup)
		{
			// Unlike the other getters, this one returns an empty list, never null, when the file
			// section, the group or its DistribLists element is missing.
			var result = new List<string>();
			var dgNode = GetDomainGroupsNode(fileName);
			var node = dgNode == null ? null : GetDomainGroupNode(domainGroup, dgNode);
			var dlNodes = node == null ? null : node.SelectSingleNode("DistribLists");
			if (dlNodes != null)
				foreach (XmlNode dlNode in dlNodes.ChildNodes)
				{
					// A child without a ListName is skipped, so the count can be lower than the
					// number of DistribList elements.
					var temp = dlNode.SelectSingleNode("ListName");
					if (temp != null)
						result.Add(temp.InnerText);
				}
			return result;
		}

		/// <summary>
		/// Вернуть список контактов пользователя из XML-файла
		/// </summary>
		/// <param name="fileName">Имя файла с настройками</param>
		/// <param name="userName">Имя пользователя</param>
		/// <param name="domainGroup">Имя группы доменов</param>
		public static List<ContactRecord> GetContactsForUser(string fileName, string userName, string domainGroup)
		{
			// Returns null when the file, group, user or Contacts element is missing. A Contacts
			// element with no children gives an empty list.
			var dgNode = GetDomainGroupsNode(fileName);
			if (dgNode == null)
				return null;
			var node = GetDomainGroupNode(domainGroup, dgNode);
			if (node == null)
				return null;
			var userNode = GetUserRecordNode(userName, node);
			if (userNode == null)
				return null;
			// WriteUser always writes a Contacts element, even when the user has no contacts. Null
			// here therefore points to a file not produced by that export, or to a user missing
			// from it.
			var userContactsNode = userNode.SelectSingleNode("Contacts");
			if (userContactsNode == null)
				return null;

			var result = new List<ContactRecord>();
			foreach (XmlNode contactNode in userContactsNode.ChildNodes)
			{
				// Each child becomes a contact even if it has none of the three fields, which
				// leaves a record with defaults only.
				var cd = new ContactRecord();

				var temp = contactNode.SelectSingleNode("Name");
				if (temp != null)
					cd.Name = temp.InnerText;

				temp = contactNode.SelectSingleNode("Shortcut");
				if (temp != null)
					cd.Shortcut = temp.InnerText;

				temp = contactNode.SelectSingleNode("Email");
				if (temp != null)
					cd.Email = temp.InnerText;

				result.Add(cd);
			}

			return result;
		}

		/// <summary>
		/// Список доменов принадлежащих группе доменов
		/// </summary>
		/// <param name="fileName">Имя файла с настройками</param>
		/// <param name="domainGroup">Имя группы</param>
		public static List<string> GetDomainsForDomainGroup(string fileName, string domainGroup)
		{
			// The export writes a Domains element only when the group has domains, so a group
			// without domains gives null here rather than an empty list.
			var dgNode = GetDomainGroupsNode(fileName);
			if (dgNode == null)
				return null;
			var node = GetDomainGroupNode(domainGroup, dgNode);
			if (node == null)
				return null;

			var domainsNode = node.SelectSingleNode("Domains");
			if (domainsNode == null)
				return null;

			var result = new List<string>();
			foreach (XmlNode domainNode in domainsNode.ChildNodes)
			{
				// Only the Name child of each Domain is read; any DomainKeys elements beside it
				// are ignored by this method.
				var temp = domainNode.SelectSingleNode("Name");
				if (temp != null)
					result.Add(temp.InnerText);
			}
			return result;
		}

		/// <summary>
		/// Информация о ключе DomainKeys для указанного домена
		/// </summary>
		/// <param name="fileName">Файл с настройками сервера</param>
		/// <param name="domainGroup">Группа доменов</param>
		/// <param name="domainName">Домен</param>
		public static DomainKeysRec GetDomainKeysRecord(string fileName, string domainGroup, string domainName)
		{
			// Scans the group's domains for the first one whose name matches without regard to
			// case and that also carries a UseDomainKeys element.
			var dgNode = GetDomainGroupsNode(fileName);
			if (dgNode == null)
				return null;
			var node = GetDomainGroupNode(domainGroup, dgNode);
			if (node == null)
				return null;

			var domainsNode = node.SelectSingleNode("Domains");
			if (domainsNode == null)
				return null;

			foreach (XmlNode domainNode in domainsNode.ChildNodes)
			{
				var temp = domainNode.SelectSingleNode("Name");
				// The third argument true makes the comparison ignore case, so "Example.COM"
				// matches "example.com".
				if (temp != null && string.Compare(temp.InnerText, domainName, true) == 0)
				{
					// WriteDomainGroup writes the DomainKeys elements only when the database had a
					// record for the domain. A matching domain without UseDomainKeys makes the
					// scan go on, and if no later entry qualifies the method returns null.
					temp = domainNode.SelectSingleNode("UseDomainKeys");
					if (temp != null)
					{
						var dkr = new DomainKeysRec();
						// The name is taken from the argument, not from the file, so a lookup for
						// "Example.COM" returns that casing even when the file holds
						// "example.com".
						dkr.DomainName = domainName;
						dkr.Enabled = Convert.ToBoolean(temp.InnerText);

						temp = domainNode.SelectSingleNode("PrivateKey");
						if (temp != null)
							dkr.PrivateKey = temp.InnerText;

						temp = domainNode.SelectSingleNode("Canonicalization");
						if (temp != null)
							dkr.Canonicalization = temp.InnerText;

						temp = domainNode.SelectSingleNode("Selector");
						if (temp != null)
							dkr.Selector = temp.InnerText;
						return dkr;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Works like GetDomainGroupsNode but selects the Mailbags section, and it also reloads the
		/// file on every call.
		/// </summary>
		private static XmlNode GetMailbagsNode(string fileName)
		{
			var doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(fileName);
			var rootNode = doc.SelectSingleNode("MSRebuildData");
			if (rootNode == null)
				return null;
			return rootNode.SelectSingleNode("Mailbags");
		}

		/// <summary>
		/// The export writes Mailbags only when at least one mailbag exists, so a file from a
		/// server without mailbags makes this return null rather than an empty list.
		/// </summary>
		public static List<MailbagRecord> GetMailbags(string fileName)
		{
			var mailbagsNode = GetMailbagsNode(fileName);
			if (mailbagsNode == null)
				return null;
			var records = new List<MailbagRecord>();
			// Every child element becomes a record, with no name matching; fields that are absent
			// keep their MailbagRecord defaults.
			foreach (XmlNode mIt in mailbagsNode.ChildNodes)
			{
				var m = new MailbagRecord();
				var d = mIt.SelectSingleNode("DomainName");
				if (d != null)
					m.DomainName = d.InnerText;
				d = mIt.SelectSingleNode("Aliases");
				if (d != null)
					m.Aliases = d.InnerText;

				d = mIt.SelectSingleNode("ValidRecipients");
				if (d != null)
					m.ValidRecipients = d.InnerText;

				d = mIt.SelectSingleNode("RelayServer");
				if (d != null)
					m.RelayServer = d.InnerText;

				d = mIt.SelectSingleNode("RelayPort");
				// The integer fields throw on non-numeric text, as in the domain group reader.
				if (d != null)
					m.RelayPort = Convert.ToInt32(d.InnerText);

				d = mIt.SelectSingleNode("Suspended");
				if (d != null)
					m.Suspended = Convert.ToBoolean(d.InnerText);

				d = mIt.SelectSingleNode("NumberOfAttempts");
				if (d != null)
					m.NumberOfAttempts = Convert.ToInt32(d.InnerText);

				d = mIt.SelectSingleNode("IntervalBetweenAttempts");
				if (d != null)
					m.IntervalBetweenAttempts = Convert.ToInt32(d.InnerText);

				d = mIt.SelectSingleNode("DeliveryIntervalIncrement");
				if (d != null)
					m.DeliveryIntervalIncrement = Convert.ToInt32(d.InnerText);
				records.Add(m);
			}
			return records;
		}


		/// <summary>
		/// Works like GetDomainGroupsNode but selects the DeliveryQueue section, reloading the file
		/// each time.
		/// </summary>
		private static XmlNode GetDeliveryQueueNode(string fileName)
		{
			var doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(fileName);
			var rootNode = doc.SelectSingleNode("MSRebuildData");
			if (rootNode == null)
				return null;
			return rootNode.SelectSingleNode("DeliveryQueue");
		}

		/// <summary>
		/// Returns null when the file has no DeliveryQueue section. The export leaves that section
		/// out when the queue is empty.
		/// </summary>
		public static List<DeliveryQueueItem> GetDeliveryQueueItems(string fileName)
		{
			var deliveryQueueNode = GetDeliveryQueueNode(fileName);
			if (deliveryQueueNode == null)
				return null;

			var records = new List<DeliveryQueueItem>();
			// Each child becomes one item, in file order. The file holds only entries whose
			// message file existed at export time.
			foreach (XmlNode qIt in deliveryQueueNode.ChildNodes)
			{
				var item = new DeliveryQueueItem();
				var d = qIt.SelectSingleNode("Created");
				// Both timestamps are parsed with the current culture and must match the text that
				// DateTime.ToString() wrote on export.
				if (d != null)
					item.Created = Convert.ToDateTime(d.InnerText);

				d = qIt.SelectSingleNode("NextAttemptTime");
				if (d != null)
					item.NextAttemptTime = Convert.ToDateTime(d.InnerText);

				d = qIt.SelectSingleNode("FromAddress");
				if (d != null)
					item.FromAddress = d.InnerText;

				d = qIt.SelectSingleNode("ToAddresses");
				if (d != null)
					item.ToAddresses = d.InnerText;

				d = qIt.SelectSingleNode("FileName");
				if (d != null)
					item.FileName = d.InnerText;

				d = qIt.SelectSingleNode("Processed");
				if (d != null)
					item.Processed = Convert.ToBoolean(d.InnerText);

				d = qIt.SelectSingleNode("IsBounce");
				if (d != null)
					item.IsBounce = Convert.ToBoolean(d.InnerText);

				d = qIt.SelectSingleNode("Domain");
				if (d != null)
					item.Domain = d.InnerText;

				d = qIt.SelectSingleNode("Attempts");
				if (d != null)
					item.Attempts = Convert.ToInt32(d.InnerText);

				d = qIt.SelectSingleNode("IpAddress");
				if (d != null)
					item.IpAddress = d.InnerText;

				d = qIt.SelectSingleNode("AuthUser");
				if (d != null)
					item.AuthUser = d.InnerText;

				d = qIt.SelectSingleNode("MailbagDomain");
				if (d != null)
					item.MailbagDomain = d.InnerText;
				d = qIt.SelectSingleNode("Suspended");
				if (d != null)
					item.Suspended = Convert.ToBoolean(d.InnerText);
				d = qIt.SelectSingleNode("History");
				if (d != null)
					item.History = d.InnerText;

				d = qIt.SelectSingleNode("IsSpam");
				if (d != null)
					item.IsSpam = Convert.ToBoolean(d.InnerText);
				d = qIt.SelectSingleNode("BoundIpAddress");
				if (d != null)
					item.BoundIpAddress = d.InnerText;
				records.Add(item);
			}
			return records;
		}

		/// <summary>
		/// Вернуть узел списка рассылки из XML-файла
		/// </summary>
		/// <param name="listName">Имя списка рассылки</param>
		/// <param name="dgNode">Узел группы доменов</param>
		private static XmlNode GetDistribListNode(string listName, XmlNode dgNode)
		{
			// The first DistribList whose ListName matches without regard to case wins; later
			// duplicates are never reached.
			var dlNodes = dgNode.SelectSingleNode("DistribLists");
			if (dlNodes == null)
				return null;
			foreach (XmlNode dlNode in dlNodes.ChildNodes)
			{
				var temp = dlNode.SelectSingleNode("ListName");
				if (temp != null)
				{
					if (string.Compare(listName, temp.InnerText, true) == 0)
						return dlNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Вернуть узел пользователя из XML-файла
		/// </summary>
		/// <param name="userName">Имя почтового ящика</param>
		/// <param name="dgNode">Узел группы доменов</param>
		private static XmlNode GetUserRecordNode(string userName, XmlNode dgNode)
		{
			// Searches only the Users child of the given group node, so the same user name in
			// another group is never matched. The first case-insensitive match is returned.
			var userNodes = dgNode.SelectSingleNode("Users");
			if (userNodes == null)
				return null;
			foreach (XmlNode userNode in userNodes.ChildNodes)
			{
				var temp = userNode.SelectSingleNode("UserName");
				if (temp != null)
				{
					if (string.Compare(userName, temp.InnerText, true) == 0)
						return userNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Вернуть узел группы доменов из XML-файла
		/// </summary>
		/// <param name="domainGroup">Имя группы доменов</param>
		/// <param name="rootNode">Корневой узел XML-файла</param>
		private static XmlNode GetDomainGroupNode(string domainGroup, XmlNode rootNode)
		{
			// Walks the direct children of the DomainGroups element and returns the first one
			// whose Name child matches without regard to case. Children without a Name are
			// skipped.
			foreach (XmlNode node in rootNode.ChildNodes)
			{
				var temp = node.SelectSingleNode("Name");
				if (temp != null)
				{
					if (string.Compare(domainGroup, temp.InnerText, true) == 0)
						return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Shared by every export helper, which all read ConnectionString from it. It is built once
		/// when the class is first used, with the constructor argument passed as written.
		/// </summary>
		private static IServerSettings serverSettings = new XmlServerSettings(true);

		#region DB2XML

		/// <summary>
		/// Выгрузить конфигурацию из БД
		/// </summary>
		public static void FromDbToXml(string fileName){
			// Indentation only makes the file readable. The readers select elements by name and do
			// not depend on layout or on element order.
			var xws = new XmlWriterSettings();
			xws.Indent = true;
			xws.IndentChars = "    ";
			// XmlWriter.Create replaces any existing file at this path. If a database call throws
			// partway, the exception propagates, and the file holds only what was written up to
			// that point.
			using (var writer = XmlWriter.Create(fileName, xws))
			{
				writer.WriteStartElement("MSRebuildData");
				// DomainGroups is always written, even when the database has no groups. Mailbags
				// and DeliveryQueue below appear only when they have entries, and the readers
				// treat their absence as null.
				writer.WriteStartElement("DomainGroups");

				// Only group names come back here; WriteDomainGroup queries the full record,
				// domains, users and lists for each name.
				var dgSeq = DomainsAndGroups.GetDomainGroups(serverSettings.ConnectionString);
				foreach (var dg in dgSeq)
					WriteDomainGroup(writer, dg);

				writer.WriteEndElement(); // </DomainGroups>

				var mailBags = Mailbags.GetMailbags(serverSettings.ConnectionString);
				// Count is read directly, so this needs a non-null list from Mailbags.GetMailbags.
				if (mailBags.Count > 0)
				{
					writer.WriteStartElement("Mailbags");
					foreach (var mb in mailBags)
						WriteMailbag(writer, mb);
					writer.WriteEndElement();
				}


				var dqItems = DeliveryQueue.GetDeliveryQueueItems(serverSettings.ConnectionString);
				if (dqItems.Count > 0)
				{
					writer.WriteStartElement("DeliveryQueue");
					foreach (var dq in dqItems)
					{
						// Queue entries whose message file no longer exists on disk are left out.
						// If every file is gone, an empty DeliveryQueue element is still written.
						if (File.Exists(dq.FileName))
							WriteDeliveryQueueItem(writer, dq);
					}
					writer.WriteEndElement();
				}
				// This closes the root element; disposing the writer at the end of the using block
				// then flushes and closes the file.
				writer.WriteEndElement(); //MSRebuildData
			}
		}

		/// <summary>
		/// Element names here must match those read in GetDeliveryQueueItems; the order of elements
		/// does not matter to that reader.
		/// </summary>
		private static void WriteDeliveryQueueItem(XmlWriter writer, DeliveryQueueItem deliveryQueueItem)
		{
			writer.WriteStartElement("QueueItem");
			// DateTime.ToString() uses the current culture's format, and the reader parses the
			// text back with Convert.ToDateTime under the culture in effect at that time.
			writer.WriteElementString("Created", deliveryQueueItem.Created.ToString());
			writer.WriteElementString("NextAttemptTime", deliveryQueueItem.NextAttemptTime.ToString());
			writer.WriteElementString("FromAddress", deliveryQueueItem.FromAddress);
			writer.WriteElementString("ToAddresses", deliveryQueueItem.ToAddresses);
			writer.WriteElementString("FileName", deliveryQueueItem.FileName);
			// bool.ToString writes "True" or "False", which Convert.ToBoolean reads back.
			writer.WriteElementString("Processed", deliveryQueueItem.Processed.ToString());
			writer.WriteElementString("IsBounce", deliveryQueueItem.IsBounce.ToString());
			writer.WriteElementString("Domain", deliveryQueueItem.Domain);
			writer.WriteElementString("Attempts", deliveryQueueItem.Attempts.ToString());
			writer.WriteElementString("IpAddress", deliveryQueueItem.IpAddress);
			writer.WriteElementString("AuthUser", deliveryQueueItem.AuthUser);
			writer.WriteElementString("MailbagDomain", deliveryQueueItem.MailbagDomain);
			writer.WriteElementString("Suspended", deliveryQueueItem.Suspended.ToString());
			writer.WriteElementString("History", deliveryQueueItem.History);
			writer.WriteElementString("IsSpam", deliveryQueueItem.IsSpam.ToString());
			writer.WriteElementString("BoundIpAddress", deliveryQueueItem.BoundIpAddress);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Element names mirror those read in GetMailbags; numbers are written with ToString and
		/// parsed back with Convert.ToInt32.
		/// </summary>
		private static void WriteMailbag(XmlWriter writer, MailbagRecord mailbagRecord)
		{
			writer.WriteStartElement("Mailbag");
			writer.WriteElementString("DomainName", mailbagRecord.DomainName);
			writer.WriteElementString("Aliases", mailbagRecord.Aliases);
			writer.WriteElementString("ValidRecipients", mailbagRecord.ValidRecipients);
			writer.WriteElementString("RelayServer", mailbagRecord.RelayServer);
			writer.WriteElementString("RelayPort", mailbagRecord.RelayPort.ToString());
			writer.WriteElementString("Suspended", mailbagRecord.Suspended.ToString());
			writer.WriteElementString("NumberOfAttempts", mailbagRecord.NumberOfAttempts.ToString());
			writer.WriteElementString("IntervalBetweenAttempts", mailbagRecord.IntervalBetweenAttempts.ToString());
			writer.WriteElementString("DeliveryIntervalIncrement", mailbagRecord.DeliveryIntervalIncrement.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// The group name is first turned into a record number, and the full record is loaded by
		/// that number. All elements of this group nest inside one DomainGroup element, which
		/// GetDomainGroupNode later matches by its Name.
		/// </summary>
		private static void WriteDomainGroup(XmlWriter writer, string domainGroup)
		{
			writer.WriteStartElement("DomainGroup");
			var recNo = DomainsAndGroups.GetDomainGroupRecNo(serverSettings.ConnectionString, domainGroup);
			var dg = DomainsAndGroups.GetDomainGroupRecord(serverSettings.ConnectionString, recNo);

			// Name is written first, and it is the child that every reader uses to find this
			// group.
			writer.WriteElementString("Name", dg.Name);
			writer.WriteElementString("CatchAllAccount", dg.CatchAllAccount);
			writer.WriteElementString("BroadcastAccount", dg.BroadcastAccount);
			writer.WriteElementString("Quota", dg.Quota.ToString());
			writer.WriteElementString("MaxUsers", dg.MaxUsers.ToString());
			writer.WriteElementString("MaxDistribLists", dg.MaxDistribLists.ToString());
			writer.WriteElementString("LocalHost", dg.LocalHost);
			writer.WriteElementString("BindIp", dg.BindIp);
			writer.WriteElementString("BouncesFrom", dg.BouncesFrom);
			writer.WriteElementString("SmtpGreeting", dg.SmtpGreeting);

			// Domains is written only for groups that have at least one domain, which is why
			// GetDomainsForDomainGroup can return null for an exported group.
			var recs = DomainsAndGroups.GetDomainsByDomainGroup(serverSettings.ConnectionString, domainGroup);
			if (recs.Count > 0)
			{
				writer.WriteStartElement("Domains");
				foreach (var domain in recs)
				{
					writer.WriteStartElement("Domain");
					writer.WriteElementString("Name", domain);
					// The four DomainKeys elements are written only when a DomainKeys record
					// exists. GetDomainKeysRecord needs UseDomainKeys to return anything for the
					// domain.
					var dkr = DomainsAndGroups.GetDomainKeysRec(serverSettings.ConnectionString, domain);
					if(dkr!=null)
					{
						writer.WriteElementString("UseDomainKeys", dkr.Enabled.ToString());
						writer.WriteElementString("PrivateKey", dkr.PrivateKey);
						writer.WriteElementString("Canonicalization", dkr.Canonicalization);
						writer.WriteElementString("Selector", dkr.Selector);
					}
					writer.WriteEndElement(); //Domain
				}
				writer.WriteEndElement(); // Domains
			}

			// Result blocks until the async lookup of user names finishes. An exception from it
			// arrives wrapped in an AggregateException.
			var uSeq = Users.GetUserNamesForDomainGroupAsync(serverSettings.ConnectionString, domainGroup).Result;
			if (uSeq.Count > 0)
			{
				writer.WriteStartElement("Users");
				// Each name is loaded again in WriteUser, which can skip a user before writing
				// anything.
				foreach (var user in uSeq)
					WriteUser(writer, user, domainGroup);
				writer.WriteEndElement();
			}

			// The list names are loaded one by one in AddDistribList, which skips those with no
			// record.
			var dlSeq = DistribLists.GetDistribListsForDomainGroup(serverSettings.ConnectionString, domainGroup);
			if (dlSeq.Count > 0)
			{
				writer.WriteStartElement("DistribLists");
				foreach (var dl in dlSeq)
					AddDistribList(writer, dl, domainGroup);
				writer.WriteEndElement();
			}

			// Domains, Users and DistribLists all nest inside this element, so the readers look
			// them up under the group node.
			writer.WriteEndElement(); // </DomainGroup>
		}

		/// <summary>
		/// When no record is found for the name, nothing is written for it, so the file can hold
		/// fewer lists than the database returned names.
		/// </summary>
		private static void AddDistribList(XmlWriter writer, string distribListName, string domainGroup)
		{
			var dl = DistribLists.GetDistribListRecord(serverSettings.ConnectionString, distribListName, domainGroup);
			if (dl != null)
			{
				writer.WriteStartElement("DistribList");
				writer.WriteElementString("ListName", dl.ListName);
				writer.WriteElementString("DomainGroup", dl.DomainGroup);
				writer.WriteElementString("TrustedOnly", dl.TrustedOnly.ToString());
				writer.WriteElementString("Members", dl.Members);
				writer.WriteEndElement();
			}
		}

		private static void WriteUser(XmlWriter writer, string userName, string domainGroup)
		{
			var recNo = Users.GetUserRecNo(serverSettings.ConnectionString,
																			 userName,
																			 domainGroup);

			// The method returns before opening the User element when recNo is below -1, so no
			// half-written User element is left for that case. Any other value goes on to the
			// record lookup.
			if (recNo < -1) return;
			writer.WriteStartElement("User");

			var userRec = Users.GetUserRecord(serverSettings.ConnectionString, recNo);

			writer.WriteElementString("UserName", userRec.UserName);
			writer.WriteElementString("RealName", userRec.RealName);
			writer.WriteElementString("DomainGroup", userRec.DomainGroup);
			writer.WriteElementString("AliasOf", userRec.AliasOf);
			// The password is taken from a separate call on the same record number, not from
			// userRec; GetUserRecord reads it back into Password unchanged.
			writer.WriteElementString("Password", Users.GetRawPasswordForUser(serverSettings.ConnectionString, recNo));
			writer.WriteElementString("Disabled", userRec.Disabled.ToString());
			writer.WriteElementString("MailboxSize", userRec.MailboxSize.ToString());
			writer.WriteElementString("MailboxUsage", userRec.MailboxUsage.ToString());
			writer.WriteElementString("ForwardAddress", userRec.ForwardAddress);
			writer.WriteElementString("KeepCopies", userRec.KeepCopies.ToString());
			writer.WriteElementString("RemoveAttachments", userRec.RemoveAttachments.ToString());
			writer.WriteElementString("SameAsLogin", userRec.SameAsLogin.ToString());
			writer.WriteElementString("ReturnAddress", userRec.ReturnAddress);
			writer.WriteElementString("SentItemsFolder", userRec.SentItemsFolder);
			writer.WriteElementString("DummyAccount", userRec.DummyAccount.ToString());
			writer.WriteElementString("NoPop3", userRec.NoPop3.ToString());
			writer.WriteElementString("NoWeb", userRec.NoWeb.ToString());
			writer.WriteElementString("NoImap", userRec.NoImap.ToString());
			writer.WriteElementString("NoSmtp", userRec.NoSmtp.ToString());
			writer.WriteElementString("NoRss", userRec.NoRss.ToString());
			// This and the other dates below use culture-dependent ToString, which must parse back
			// under the reading machine's culture.
			writer.WriteElementString("LastLoginDateTime", userRec.LastLoginDateTime.ToString());
			writer.WriteElementString("LastLoginProtocol", userRec.LastLoginProtocol);
			writer.WriteElementString("LastLoginIPAddress", userRec.LastLoginIPAddress);
			writer.WriteElementString("AutoresponderEnabled", userRec.AutoresponderEnabled.ToString());
			writer.WriteElementString("AutoresponderSubject", userRec.AutoresponderSubject);
			writer.WriteElementString("AutoresponderBody", userRec.AutoresponderBody);
			writer.WriteElementString("AutoresponderEncoding", userRec.AutoresponderEncoding.ToString());
			writer.WriteElementString("AutoresponderCharset", userRec.AutoresponderCharset);
			writer.WriteElementString("AutoresponderHours", userRec.AutoResponderHours.ToString());
			writer.WriteElementString("WhiteList", userRec.WhiteList);

			writer.WriteElementString("ProviderUserKey", userRec.ProviderUserKey);
			writer.WriteElementString("LastActivityDate", userRec.LastActivityDate.ToString());
			writer.WriteElementString("LastPasswordChangedDate", userRec.LastPasswordChangedDate.ToString());
			writer.WriteElementString("CreationDate", userRec.CreationDate.ToString());
			writer.WriteElementString("AlternateEmail", userRec.AlternateEmail);
			writer.WriteElementString("PageSize", userRec.PageSize.ToString());
			writer.WriteElementString("DefaultContentType", userRec.DefaultContentType.ToString());
			writer.WriteElementString("DefaultCharset", userRec.DefaultCharset);
			writer.WriteElementString("DefaultEncoding", userRec.DefaultEncoding.ToString());
			writer.WriteElementString("UseIFrame", userRec.UseIFrame.ToString());
			writer.WriteElementString("UseTrashFolder", userRec.UseTrashFolder.ToString());
			writer.WriteElementString("DisplayMsgCount", userRec.DisplayMsgCount.ToString());
			writer.WriteElementString("TextFiltersDisabled", userRec.TextFiltersDisabled.ToString());
			writer.WriteElementString("TextFilters", userRec.TextFilters);
			writer.WriteElementString("TextFiltersCaseSensitive", userRec.TextFiltersCaseSensitive.ToString());
			writer.WriteElementString("TextFiltersScanBodies", userRec.TextFiltersScanBodies.ToString());
			writer.WriteElementString("AttFiltersDisabled", userRec.AttFiltersDisabled.ToString());
			writer.WriteElementString("AttFilters", userRec.AttFilters);
			writer.WriteElementString("UseJunkFolder", userRec.UseJunkFolder.ToString());
			writer.WriteElementString("JunkFolderName", userRec.JunkFolderName);
			writer.WriteElementString("ServerAdmin", userRec.ServerAdmin.ToString());
			writer.WriteElementString("GroupAdmin", userRec.GroupAdmin.ToString());
			writer.WriteElementString("NoGreylisting", userRec.NoGreylisting.ToString());
			writer.WriteElementString("NoGlobalFiltering", userRec.NoGlobalFiltering.ToString());
			writer.WriteElementString("InboxFolderName", userRec.InboxFolderName);
			// Contacts is opened for every user, even one without contacts. GetContactsForUser
			// therefore returns an empty list, not null, for users written here.
			writer.WriteStartElement("Contacts");
			// Contacts are read by the user's record number, so they belong to exactly the record
			// written above.
			foreach (var contact in Contacts.GetContactsForUser(serverSettings.ConnectionString, recNo))
			{
				writer.WriteStartElement("Contact");
				writer.WriteElementString("Name", contact.Name);
				writer.WriteElementString("Shortcut", contact.Shortcut);
				writer.WriteElementString("Email", contact.Email);
				writer.WriteEndElement();
			}
			writer.WriteEndElement(); // </Contacts>
			// This closes the User element; the enclosing Users element is closed by
			// WriteDomainGroup after the loop.
			writer.WriteEndElement(); // </User>
		}
		#endregion
	}
}
