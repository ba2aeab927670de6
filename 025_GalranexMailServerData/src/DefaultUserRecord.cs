/*
 * Carries the settings a new user starts with. Its property initializers are the defaults used
 * when nothing overrides them, and it is [Serializable] and exposed through IDefaultUserRecord.
 */
using System;
using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.Data
{
	/// <summary>
	/// Settings given to new users (the DefaultUser table, profile "Default").
	/// </summary>
	[Serializable]
	public class DefaultUserRecord : IDefaultUserRecord
	{
		/// <summary>
		/// -1 is the value these data classes use for a record that has no row.
		/// </summary>
		public int RecNo { get; set; } = -1;

		public int MailboxSize { get; set; } = 0;

		public bool SameAsLogin { get; set; } = false;

		public bool NoPop3 { get; set; } = false;

		public bool NoWeb { get; set; } = false;

		public bool NoImap { get; set; } = false;

		public bool NoSmtp { get; set; } = false;

		/// <summary>
		/// Unlike the other No* flags, this one defaults to true.
		/// </summary>
		public bool NoRss { get; set; } = true;

		public bool AutoresponderEnabled { get; set; } = false;

		/// <summary>
		/// The autoresponder subject and body have ready texts even though AutoresponderEnabled
		/// starts false.
		/// </summary>
		public string AutoresponderSubject { get; set; } = "Automated Response";

		public string AutoresponderBody { get; set; } = "Your message has arrived.  We will reply as soon as we can.";

		public int AutoresponderEncoding { get; set; } = 0;

		public string AutoresponderCharset { get; set; } = "us-ascii";

		public int AutoresponderHours { get; set; } = 24;

		public int PageSize { get; set; } = 25;

		public string DefaultCharset { get; set; } = "us-ascii";

		public int DefaultContentType { get; set; } = 0;

		public int DefaultEncoding { get; set; } = 0;

		public bool UseIFrame { get; set; } = false;

		public bool UseTrashFolder { get; set; } = true;

		public bool DisplayMsgCount { get; set; } = false;

		public bool NoGreylisting { get; set; } = false;

		public string InboxFolderName { get; set; } = "Inbox";

		public int MaxRcptTo { get; set; } = 0;

		public string SpamFolder { get; set; } = "Spam";

		public string SentItemsFolder { get; set; } = "Sent Items";

		public string DeletedItemsFolder { get; set; } = "Deleted Items";

		public string ArchiveFolder { get; set; } = "Archive";
	}
}
