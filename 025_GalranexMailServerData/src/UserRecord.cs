/*
 * A serializable per-user account record covering identity, mailbox limits, protocol access flags,
 * autoresponder text, webmail preferences and filtering options. Most members are auto-properties
 * with defaults. A few accessors normalise values: WhiteList and AttFilters strip characters on
 * set, and AutoresponderBody adds a CRLF on read. NoGreylisting and NoGlobalFiltering map booleans
 * onto integer status fields, with true as 2 and false as 0. AssignDefaultsAsync and
 * AssignDefaults copy the same subset of fields from the DefaultUserRecord returned by Users, and
 * leave the record untouched when none comes back.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.Data
{
	[Serializable]
	public class UserRecord : IUserRecord
	{
		public int RecNo { get; set; } = -1;

		public string UserName { get; set; } = String.Empty;

		public string RealName { get; set; } = String.Empty;

		public string DomainGroup { get; set; } = "_Default";

		public string AliasOf { get; set; } = String.Empty;

		public string Password { get; set; } = String.Empty;

		public string ConfirmPassword { get; set; } = String.Empty;

		public bool Disabled { get; set; } = false;

		public int MailboxSize { get; set; } = 0;

		public long MailboxUsage { get; set; } = -1;

		public string ForwardAddress { get; set; } = String.Empty;

		public bool KeepCopies { get; set; } = false;

		public bool RemoveAttachments { get; set; } = false;

		public bool SameAsLogin { get; set; } = false;

		public string ReturnAddress { get; set; } = String.Empty; 

		public string SentItemsFolder { get; set; } = "Sent Items";

		public string DeletedItemsFolder { get; set; } = "Deleted Items";

		public string ArchiveFolder { get; set; } = "Archive";

		public bool DummyAccount { get; set; } = false;

		public bool NoPop3 { get; set; } = false;

		public bool NoWeb { get; set; } = false;

		public bool NoImap { get; set; } = false;

		public bool NoSmtp { get; set; } = false;

		public bool NoRss { get; set; } = false;

		/// <summary>
		/// Until a login is stored, the time stays at DateTime.MinValue and the protocol and IP at
		/// the literal "???".
		/// </summary>
		public System.DateTime LastLoginDateTime { get; set; } = System.DateTime.MinValue;

		public String LastLoginProtocol { get; set; } = "???";

		public String LastLoginIPAddress { get; set; } = "???";
		
		public bool AutoresponderEnabled { get; set; } = false;

		public String AutoresponderSubject { get; set; } = "Automated Response";

		/// <summary>
		/// Stored as given; the CRLF ending is added only when read, so this field itself may lack
		/// it.
		/// </summary>
		private string autoresponderBody="Your messsage has arrived. We will reply as soon as we can";

		public int AutoresponderEncoding { get; set; } = 0;

		public String AutoresponderCharset { get; set; } = "us-ascii";

		public int AutoResponderHours { get; set; } = 24;

		public string AutoresponderBody
		{
			get
			{
				// Example: "Away" reads back as "Away\r\n", while "Away\r\n" comes back unchanged.
				// An empty body reads as "\r\n". The stored value must be non-null, or EndsWith
				// cannot be called.
				if(!autoresponderBody.EndsWith("\r\n"))
					return autoresponderBody + "\r\n";
				else
					return autoresponderBody;
			}
			set
			{
				autoresponderBody=value;
			}
		}

		/// <summary>
		/// Written only through the WhiteList setter, so apart from its initial empty value it
		/// never holds CR, LF or spaces.
		/// </summary>
		string whiteList=String.Empty;

		public bool AutoWhiteListing { get; set; } = false;

		public int AutoWhiteListWaitTime { get; set; } = 2;

		public string WhiteList
		{
			get
			{
				return whiteList;
			}
			set
			{
				whiteList=TrimNewLines(value);
			}
		}

		public String ProviderUserKey { get; set; } = "";		

		public DateTime LastActivityDate { get; set; } = System.DateTime.Now;

		public DateTime LastPasswordChangedDate { get; set; } = System.DateTime.Now;

		public DateTime CreationDate { get; set; } = System.DateTime.Now;	
		
		public string AlternateEmail { get; set; } = "";

		public int PageSize { get; set; } = 25;

		public int DefaultContentType { get; set; } = 0;

		public string DefaultCharset { get; set; } = "us-ascii";

		public int DefaultEncoding { get; set; } = 0;

		public bool UseIFrame { get; set; } = false;

		public bool UseTrashFolder { get; set; } = false;

		public bool DisplayMsgCount { get; set; } = false;

		public bool TextFiltersDisabled { get; set; } = true;

		public string TextFilters { get; set; } = "";

		public bool TextFiltersCaseSensitive { get; set; } = false;

		public bool TextFiltersScanBodies { get; set; } = false;

		public bool AttFiltersDisabled { get; set; } = true;

		/// <summary>
		/// Written only through the AttFilters setter, so it never holds spaces or "*." sequences.
		/// </summary>
		string attFilters="";

		public bool UseJunkFolder { get; set; } = false;

		public string JunkFolderName { get; set; } = "";

		public bool ServerAdmin { get; set; } = false;

		public bool GroupAdmin { get; set; } = false;


		public string InboxFolderName { get; set; } = "Inbox";

		public int MaxRcptTo { get; set; } = 0;

		public int ActualRcptTo { get; set; } = 0;

		/// <summary>
		/// Today gives local midnight of the day the object was created, unlike the Now-based dates
		/// above, which keep the time of day.
		/// </summary>
		public DateTime RcptToDate { get; set; } = System.DateTime.Today;

		public int GlobalTextFilters { get; set; } = 0;

		public int GlobalAttachmentFilters { get; set; } = 0;

		public int ClamAntivirus { get; set; } = 0;

		public int Spf { get; set; } = 0;

		public int Greylisting { get; set; } = 0;

		public int ReversePtr { get; set; } = 0;

		public int Dnsbl { get; set; } = 0;

		public int AddressVerification { get; set; } = 0;

		public int GeoIp { get; set; } = 0;

		public bool ForwardMailFrom { get; set; } = false;

		public string MD5Secret { get; set; } = String.Empty;

		public string AttFilters
		{
			get
			{
				return attFilters;
			}
			set
			{
				// Both sequences are removed wherever they occur. Example: "*.exe, *.bat" becomes
				// "exe,bat".
				StringBuilder sb=new StringBuilder(value);
				sb.Replace(" ","");
				sb.Replace("*.","");
				attFilters=sb.ToString();
			}
		}
		public bool NoGreylisting
		{
			get
			{
				// True only for exactly 2, so a value such as 1 reads as false. Setting false
				// writes 0, which discards any earlier 1.
				return Greylisting==2;
			}
			set
			{
				if(value)
					Greylisting=2;
				else
					Greylisting=0;
			}
		}
		public bool NoGlobalFiltering
		{
			get
			{
				// True only when all nine status fields equal 2. Example: with Spf at 0 and the
				// other eight at 2, this returns false.
				return GlobalTextFilters==2 && GlobalAttachmentFilters==2 && 
					ClamAntivirus==2 && Spf==2 &&
					Greylisting==2 && ReversePtr==2 && Dnsbl==2 &&
					AddressVerification==2 && GeoIp==2;
			}
			set
			{
				// The -1 is always replaced by one of the two branches below.
				int status=-1;

				if(value)
					status=2;
				else
					status=0;

				// The same status goes to all nine fields, so setting false wipes any mix of
				// per-check values to 0.
				GlobalTextFilters=status;
				GlobalAttachmentFilters=status;
				ClamAntivirus=status;
				Spf=status;
				Greylisting=status;
				ReversePtr=status;
				Dnsbl=status;
				AddressVerification=status;
				GeoIp=status;
			}
		}

		public string SpamFolder { get; set; } = "Spam";

		public int SARejectAction { get; set; } = -1;

		public string CalendarId { get; set; } = "";

		public bool NoReply { get; set; } = false;

		public override string ToString()
		{
			// Example: UserName "user1" with the default group gives "user1 at _Default".
			return String.Format("{0} at {1}",UserName,DomainGroup);
		}

		string TrimNewLines(string str)
		{
			StringBuilder sb=new StringBuilder(str);
			sb.Replace("\r","");
			sb.Replace("\n","");
			sb.Replace(" ","");
			return sb.ToString();
		}

		/// <summary>
		/// Copies only the preference fields listed below. Name, password, forwarding, filters and
		/// login data are left as they are. When no default record is returned, nothing changes.
		/// </summary>
		public async Task AssignDefaultsAsync(string connString)
		{			
			DefaultUserRecord defaultUserRecord = await Galranex.MailServer.Data.Users.GetDefaultUserRecordAsync(connString);

			if(defaultUserRecord!=null)
			{
				MailboxSize=defaultUserRecord.MailboxSize;
				SameAsLogin=defaultUserRecord.SameAsLogin;
				NoPop3=defaultUserRecord.NoPop3;
				NoWeb=defaultUserRecord.NoWeb;
				NoImap=defaultUserRecord.NoImap;
				NoSmtp=defaultUserRecord.NoSmtp;
				NoRss=defaultUserRecord.NoRss;
				AutoresponderEnabled=defaultUserRecord.AutoresponderEnabled;
				AutoresponderSubject=defaultUserRecord.AutoresponderSubject;
				autoresponderBody=defaultUserRecord.AutoresponderBody;
				AutoresponderEncoding=defaultUserRecord.AutoresponderEncoding;
				AutoresponderCharset=defaultUserRecord.AutoresponderCharset;
				AutoResponderHours=defaultUserRecord.AutoresponderHours;
				PageSize=defaultUserRecord.PageSize;
				DefaultCharset=defaultUserRecord.DefaultCharset;
				DefaultContentType=defaultUserRecord.DefaultContentType;
				DefaultEncoding=defaultUserRecord.DefaultEncoding;
				UseIFrame=defaultUserRecord.UseIFrame;
				UseTrashFolder=defaultUserRecord.UseTrashFolder;
				DisplayMsgCount=defaultUserRecord.DisplayMsgCount;
				// Assigned through the setter, so Greylisting becomes exactly 2 or 0, which also
				// affects what NoGlobalFiltering reports.
				NoGreylisting=defaultUserRecord.NoGreylisting;
				InboxFolderName=defaultUserRecord.InboxFolderName;
				MaxRcptTo=defaultUserRecord.MaxRcptTo;
				SpamFolder=defaultUserRecord.SpamFolder;
				SentItemsFolder=defaultUserRecord.SentItemsFolder;
				DeletedItemsFolder=defaultUserRecord.DeletedItemsFolder;
				ArchiveFolder=defaultUserRecord.ArchiveFolder;
			}
		}

		/// <summary>
		/// Synchronous twin of AssignDefaultsAsync that copies the same fields in the same order; a
		/// field added to one copy list must also be added to the other to keep them in step.
		/// </summary>
		public void AssignDefaults(string connString)
		{			
			DefaultUserRecord defaultUserRecord = Galranex.MailServer.Data.Users.GetDefaultUserRecord(connString);

			if(defaultUserRecord!=null)
			{
				MailboxSize=defaultUserRecord.MailboxSize;
				SameAsLogin=defaultUserRecord.SameAsLogin;
				NoPop3=defaultUserRecord.NoPop3;
				NoWeb=defaultUserRecord.NoWeb;
				NoImap=defaultUserRecord.NoImap;
				NoSmtp=defaultUserRecord.NoSmtp;
				NoRss=defaultUserRecord.NoRss;
				AutoresponderEnabled=defaultUserRecord.AutoresponderEnabled;
				AutoresponderSubject=defaultUserRecord.AutoresponderSubject;
				autoresponderBody=defaultUserRecord.AutoresponderBody;
				AutoresponderEncoding=defaultUserRecord.AutoresponderEncoding;
				AutoresponderCharset=defaultUserRecord.AutoresponderCharset;
				AutoResponderHours=defaultUserRecord.AutoresponderHours;
				PageSize=defaultUserRecord.PageSize;
				DefaultCharset=defaultUserRecord.DefaultCharset;
				DefaultContentType=defaultUserRecord.DefaultContentType;
				DefaultEncoding=defaultUserRecord.DefaultEncoding;
				UseIFrame=defaultUserRecord.UseIFrame;
				UseTrashFolder=defaultUserRecord.UseTrashFolder;
				DisplayMsgCount=defaultUserRecord.DisplayMsgCount;
				NoGreylisting=defaultUserRecord.NoGreylisting;
				InboxFolderName=defaultUserRecord.InboxFolderName;
				MaxRcptTo=defaultUserRecord.MaxRcptTo;
				SpamFolder=defaultUserRecord.SpamFolder;
				SentItemsFolder=defaultUserRecord.SentItemsFolder;
				DeletedItemsFolder=defaultUserRecord.DeletedItemsFolder;
				ArchiveFolder=defaultUserRecord.ArchiveFolder;
			}
		}
	}
}
