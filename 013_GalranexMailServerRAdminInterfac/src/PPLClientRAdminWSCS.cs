#pragma warning disable 1591

namespace Galranex.MailServer.RAdminInterface
{
    /// <summary>
    /// Server-wide default user settings, as returned by IRAdmin.GetDefaultUserRec. It carries no
    /// RecNo, user name or domain group, only settings, and its property names and types match
    /// UserRec's, with one exception: this class spells AutoresponderHours with a lower-case r
    /// where UserRec has AutoResponderHours, which matters to any code that copies between the two
    /// by name. The Serializable attribute lets runtime formatters write its private fields
    /// directly.
    /// </summary>
    [System.SerializableAttribute()]
    public class DefaultUserRec
    {

        private bool sameAsLoginField = false;

        /// <summary>
        /// Defaults to 0, the same default and the same int type as UserRec.MailboxSize, so a value
        /// moves between the two without conversion.
        /// </summary>
        private int mailboxSizeField = 0;

        /// <summary>
        /// NoPop3, NoWeb, NoImap and NoSmtp all start false, as do the same-named flags in UserRec.
        /// </summary>
        private bool noPop3Field = false;

        private bool noWebField = false;

        private bool noImapField = false;

        private bool noSmtpField = false;

        /// <summary>
        /// NoRss is the only No* flag that starts true here, while UserRec's noRssField starts
        /// false, so a UserRec built with new and one filled from these defaults differ on this
        /// flag.
        /// </summary>
        private bool noRssField = true;

        /// <summary>
        /// The autoresponder starts disabled, but its subject, body, charset and hours already hold
        /// non-empty defaults, so turning it on without setting them still leaves text and a
        /// charset in place.
        /// </summary>
        private bool autoresponderEnabledField = false;

        private string autoresponderSubjectField = "Automated Response";

        /// <summary>
        /// This default body has no trailing CRLF, and this class's AutoresponderBody getter adds
        /// none, whereas UserRec's default body ends in CRLF and its getter appends one when
        /// missing; the two classes therefore return different text for what reads as the same
        /// message.
        /// </summary>
        private string autoresponderBodyField = "Your messsage has arrived. We will reply as soon as we can";

        /// <summary>
        /// The encoding and content-type ints are passed through unchanged; no mapping from their
        /// values is defined in these types, so set only values the server side accepts.
        /// </summary>
        private int autoresponderEncodingField = 0;

        /// <summary>
        /// us-ascii is the IANA charset name; it is also the default for DefaultCharset here and
        /// for both charset fields in UserRec.
        /// </summary>
        private string autoresponderCharSetField = "us-ascii";

        /// <summary>
        /// 24 matches UserRec's autoResponderHoursField default.
        /// </summary>
        private int autoresponderHoursField = 24;

        /// <summary>
        /// 25 matches the default of UserRec.PageSize.
        /// </summary>
        private int pageSizeField = 25;

        private int defaultContentTypeField = 0;

        private string defaultCharsetField = "us-ascii";

        private int defaultEncodingField = 0;

        private bool useIFrameField = false;

        private bool useTrashFolderField = false;

        private bool displayMsgCountField = false;

        private bool noGreylistingField = false;

        /// <summary>
        /// Inbox is the default folder name here and in UserRec.
        /// </summary>
        private string inboxFolderNameField = "Inbox";

        /// <summary>
        /// Starts at 0 here and in UserRec; UserRec also carries ActualRcptTo, which has no
        /// counterpart in this class.
        /// </summary>
        private int maxRcptToField = 0;

        public bool SameAsLogin
        {
            get
            {
                return this.sameAsLoginField;
            }
            set
            {
                this.sameAsLoginField = value;
            }
        }

        public int MailboxSize
        {
            get
            {
                return this.mailboxSizeField;
            }
            set
            {
                this.mailboxSizeField = value;
            }
        }

        public bool NoPop3
        {
            get
            {
                return this.noPop3Field;
            }
            set
            {
                this.noPop3Field = value;
            }
        }

        public bool NoWeb
        {
            get
            {
                return this.noWebField;
            }
            set
            {
                this.noWebField = value;
            }
        }

        public bool NoImap
        {
            get
            {
                return this.noImapField;
            }
            set
            {
                this.noImapField = value;
            }
        }

        public bool NoSmtp
        {
            get
            {
                return this.noSmtpField;
            }
            set
            {
                this.noSmtpField = value;
            }
        }

        public bool NoRss
        {
            get
            {
                return this.noRssField;
            }
            set
            {
                this.noRssField = value;
            }
        }

        public bool AutoresponderEnabled
        {
            get
            {
                return this.autoresponderEnabledField;
            }
            set
            {
                this.autoresponderEnabledField = value;
            }
        }

        public string AutoresponderSubject
        {
            get
            {
                return this.autoresponderSubjectField;
            }
            set
            {
                this.autoresponderSubjectField = value;
            }
        }

        public string AutoresponderBody
        {
            get
            {
                return this.autoresponderBodyField;
            }
            set
            {
                this.autoresponderBodyField = value;
            }
        }

        public int AutoresponderEncoding
        {
            get
            {
                return this.autoresponderEncodingField;
            }
            set
            {
                this.autoresponderEncodingField = value;
            }
        }

        /// <summary>
        /// The public name is AutoresponderCharset while the backing field is
        /// autoresponderCharSetField; formatters that write private fields record the field name,
        /// property-based ones record the property name.
        /// </summary>
        public string AutoresponderCharset
        {
            get
            {
                return this.autoresponderCharSetField;
            }
            set
            {
                this.autoresponderCharSetField = value;
            }
        }

        /// <summary>
        /// Lower-case r here; UserRec names the same setting AutoResponderHours, so name-based
        /// mapping must handle the difference.
        /// </summary>
        public int AutoresponderHours
        {
            get
            {
                return this.autoresponderHoursField;
            }
            set
            {
                this.autoresponderHoursField = value;
            }
        }

        public int PageSize
        {
            get
            {
                return this.pageSizeField;
            }
            set
            {
                this.pageSizeField = value;
            }
        }

        public int DefaultContentType
        {
            get
            {
                return this.defaultContentTypeField;
            }
            set
            {
                this.defaultContentTypeField = value;
            }
        }

        public string DefaultCharset
        {
            get
            {
                return this.defaultCharsetField;
            }
            set
            {
                this.defaultCharsetField = value;
            }
        }

        public int DefaultEncoding
        {
            get
            {
                return this.defaultEncodingField;
            }
            set
            {
                this.defaultEncodingField = value;
            }
        }

        public bool UseIFrame
        {
            get
            {
                return this.useIFrameField;
            }
            set
            {
                this.useIFrameField = value;
            }
        }

        public bool UseTrashFolder
        {
            get
            {
                return this.useTrashFolderField;
            }
            set
            {
                this.useTrashFolderField = value;
            }
        }

        public bool DisplayMsgCount
        {
            get
            {
                return this.displayMsgCountField;
            }
            set
            {
                this.displayMsgCountField = value;
            }
        }

        public bool NoGreylisting
        {
            get
            {
                return this.noGreylistingField;
            }
            set
            {
                this.noGreylistingField = value;
            }
        }

        public string InboxFolderName
        {
            get
            {
                return this.inboxFolderNameField;
            }
            set
            {
                this.inboxFolderNameField = value;
            }
        }

        public int MaxRcptTo
        {
            get
            {
                return this.maxRcptToField;
            }
            set
            {
                this.maxRcptToField = value;
            }
        }
    }

    /// <summary>
    /// A distribution list as the IRAdmin list methods exchange it: a name, its domain group, two
    /// access flags and the member text. The interface finds a list either by RecNo or by ListName
    /// together with DomainGroup, and deletes or updates it by passing the whole record.
    /// </summary>
    [System.SerializableAttribute()]
    public class DistribListRec
    {

        /// <summary>
        /// Starts at -1, the value SAGetDistribListRecNo returns for a list it cannot find, so a
        /// record built with new carries no file position until the server supplies one.
        /// </summary>
        private int recNoField = -1;

        private string listNameField = "";

        /// <summary>
        /// Starts empty; per the interface, InsertDistribList places the list in the caller's own
        /// domain group whatever this property holds.
        /// </summary>
        private string domainGroupField = "";

        /// <summary>
        /// TrustedOnly and MembersOnly both start false and are independent; nothing in this type
        /// stops both from being true at once.
        /// </summary>
        private bool trustedOnlyField = false;

        private bool membersOnlyField = false;

        /// <summary>
        /// Members is a single string rather than a collection, so any splitting into addresses
        /// happens outside this type; it starts empty.
        /// </summary>
        private string membersField = "";

        public int RecNo
        {
            get
            {
                return this.recNoField;
            }
            set
            {
                this.recNoField = value;
            }
        }

        public string ListName
        {
            get
            {
                return this.listNameField;
            }
            set
            {
                this.listNameField = value;
            }
        }

        public string DomainGroup
        {
            get
            {
                return this.domainGroupField;
            }
            set
            {
                this.domainGroupField = value;
            }
        }

        public bool TrustedOnly
        {
            get
            {
                return this.trustedOnlyField;
            }
            set
            {
                this.trustedOnlyField = value;
            }
        }

        public bool MembersOnly
        {
            get
            {
                return this.membersOnlyField;
            }
            set
            {
                this.membersOnlyField = value;
            }
        }

        public string Members
        {
            get
            {
                return this.membersField;
            }
            set
            {
                this.membersField = value;
            }
        }
    }

    /// <summary>
    /// Settings for one domain group, read with GetDomainGroupRec or SAGetDomainGroups and written
    /// through the domain group update and insert methods. Name identifies the group, and the
    /// interface keeps the group named _Default from being deleted.
    /// </summary>
    [System.SerializableAttribute()]
    public class DomainGroupRec
    {

        /// <summary>
        /// Starts at -1, outside the zero-based record range, until the server fills it.
        /// </summary>
        private int recNoField = -1;

        /// <summary>
        /// nameField has no initializer, so Name is null on a new instance, unlike every other
        /// string field in this class, which starts empty; set it before the record is inserted,
        /// compared or used as a key.
        /// </summary>
        private string nameField;

        /// <summary>
        /// CatchAllAccount and BroadcastAccount hold account names as plain strings and are not
        /// checked against existing users here.
        /// </summary>
        private string catchAllAccountField = "";

        private string broadcastAccountField = "";

        /// <summary>
        /// LocalHost, BindIp, BouncesFrom and SmtpGreeting are free-form strings; BindIp is not
        /// parsed, so a malformed address passes through this type unnoticed.
        /// </summary>
        private string localHostField = "";

        private string bindIpField = "";

        private string bouncesFromField = "";

        private string smtpGreetingField = "";

        /// <summary>
        /// The nine int settings from here through geoIpField exist with the same names in
        /// MailbagRec and UserRec, so each named setting appears on all three record types; all
        /// start at 0 and every property returns its value unchanged.
        /// </summary>
        private int globalTextFiltersField = 0;

        private int globalAttachmentFiltersField = 0;

        private int clamAntivirusField = 0;

        private int spfField = 0;

        private int greylistingField = 0;

        private int reversePtrField = 0;

        private int dnsblField = 0;

        private int addressVerificationField = 0;
        private int geoIpField = 0;

        public int RecNo
        {
            get
            {
                return this.recNoField;
            }
            set
            {
                this.recNoField = value;
            }
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string CatchAllAccount
        {
            get
            {
                return this.catchAllAccountField;
            }
            set
            {
                this.catchAllAccountField = value;
            }
        }

        public string BroadcastAccount
        {
            get
            {
                return this.broadcastAccountField;
            }
            set
            {
                this.broadcastAccountField = value;
            }
        }

        public string LocalHost
        {
            get
            {
                return this.localHostField;
            }
            set
            {
                this.localHostField = value;
            }
        }

        public string BindIp
        {
            get
            {
                return this.bindIpField;
            }
            set
            {
                this.bindIpField = value;
            }
        }

        public string BouncesFrom
        {
            get
            {
                return this.bouncesFromField;
            }
            set
            {
                this.bouncesFromField = value;
            }
        }

        public string SmtpGreeting
        {
            get
            {
                return this.smtpGreetingField;
            }
            set
            {
                this.smtpGreetingField = value;
            }
        }

        public int GlobalTextFilters
        {
            get
            {
                return this.globalTextFiltersField;
            }
            set
            {
                this.globalTextFiltersField = value;
            }
        }

        public int GlobalAttachmentFilters
        {
            get
            {
                return this.globalAttachmentFiltersField;
            }
            set
            {
                this.globalAttachmentFiltersField = value;
            }
        }

        public int ClamAntivirus
        {
            get
            {
                return this.clamAntivirusField;
            }
            set
            {
                this.clamAntivirusField = value;
            }
        }

        public int Spf
        {
            get
            {
                return this.spfField;
            }
            set
            {
                this.spfField = value;
            }
        }

        public int Greylisting
        {
            get
            {
                return this.greylistingField;
            }
            set
            {
                this.greylistingField = value;
            }
        }

        public int ReversePtr
        {
            get
            {
                return this.reversePtrField;
            }
            set
            {
                this.reversePtrField = value;
            }
        }

        public int Dnsbl
        {
            get
            {
                return this.dnsblField;
            }
            set
            {
                this.dnsblField = value;
            }
        }

        public int AddressVerification
        {
            get
            {
                return this.addressVerificationField;
            }
            set
            {
                this.addressVerificationField = value;
            }
        }

        public int GeoIp
        {
            get
            {
                return this.geoIpField;
            }
            set
            {
                this.geoIpField = value;
            }
        }
    }

    /// <summary>
    /// One domain's mailbag record, keyed by DomainName: the interface deletes a mailbag either by
    /// the record or by its domain name, and SAGetDefaultMailbagRec returns a single default one.
    /// It holds alias and recipient text, relay and retry settings, a suspension flag and the same
    /// nine filtering ints as DomainGroupRec.
    /// </summary>
    [System.SerializableAttribute()]
    public class MailbagRec
    {

        /// <summary>
        /// Starts at -1, outside the zero-based record range, until the server fills it.
        /// </summary>
        private int recNoField = -1;

        /// <summary>
        /// Starts empty; the interface's DeleteDomainName expects lowercase names and
        /// SAGetDomainGroupByDomainName accepts them with or without a leading @, but this property
        /// stores whatever it is given without normalising case or stripping @.
        /// </summary>
        private string domainNameField = "";

        /// <summary>
        /// Aliases and ValidRecipients are single strings; no separator or format is enforced here.
        /// </summary>
        private string aliasesField = "";

        private string validRecipientsField = "";

        /// <summary>
        /// RelayServer starts empty and RelayPort at 25, the standard SMTP port, so setting only a
        /// server name leaves the relay on port 25.
        /// </summary>
        private string relayServerField = "";

        private int relayPortField = 25;

        /// <summary>
        /// Starts false, so a mailbag built with new is not suspended unless the caller sets this
        /// flag.
        /// </summary>
        private bool suspendedField = false;

        /// <summary>
        /// NumberOfAttempts 50, IntervalBetweenAttempts 60 and DeliveryIntervalIncrement 0 are
        /// plain ints; this type attaches no unit to them and does not check that they are
        /// positive.
        /// </summary>
        private int numberOfAttemptsField = 50;

        private int intervalBetweenAttemptsField = 60;

        private int deliveryIntervalIncrementField = 0;

        /// <summary>
        /// MainServer starts empty and is a separate field from RelayServer; setting one does not
        /// change the other.
        /// </summary>
        private string mainServerField = "";

        private int globalTextFiltersField = 0;

        private int globalAttachmentFiltersField = 0;

        private int clamAntivirusField = 0;

        private int spfField = 0;

        private int greylistingField = 0;

        private int reversePtrField = 0;

        private int dnsblField = 0;

        private int addressVerificationField = 0;
        private int geoIpField = 0;

        public int RecNo
        {
            get
            {
                return this.recNoField;
            }
            set
            {
                this.recNoField = value;
            }
        }

        public string DomainName
        {
            get
            {
                return this.domainNameField;
            }
            set
            {
                this.domainNameField = value;
            }
        }

        public string Aliases
        {
            get
            {
                return this.aliasesField;
            }
            set
            {
                this.aliasesField = value;
            }
        }

        public string ValidRecipients
        {
            get
            {
                return this.validRecipientsField;
            }
            set
            {
                this.validRecipientsField = value;
            }
        }

        public string RelayServer
        {
            get
            {
                return this.relayServerField;
            }
            set
            {
                this.relayServerField = value;
            }
        }

        public int RelayPort
        {
            get
            {
                return this.relayPortField;
            }
            set
            {
                this.relayPortField = value;
            }
        }

        public bool Suspended
        {
            get
            {
                return this.suspendedField;
            }
            set
            {
                this.suspendedField = value;
            }
        }

        public int NumberOfAttempts
        {
            get
            {
                return this.numberOfAttemptsField;
            }
            set
            {
                this.numberOfAttemptsField = value;
            }
        }

        public int IntervalBetweenAttempts
        {
            get
            {
                return this.intervalBetweenAttemptsField;
            }
            set
            {
                this.intervalBetweenAttemptsField = value;
            }
        }

        public int DeliveryIntervalIncrement
        {
            get
            {
                return this.deliveryIntervalIncrementField;
            }
            set
            {
                this.deliveryIntervalIncrementField = value;
            }
        }

        public string MainServer
        {
            get
            {
                return this.mainServerField;
            }
            set
            {
                this.mainServerField = value;
            }
        }

        public int GlobalTextFilters
        {
            get
            {
                return this.globalTextFiltersField;
            }
            set
            {
                this.globalTextFiltersField = value;
            }
        }

        public int GlobalAttachmentFilters
        {
            get
            {
                return this.globalAttachmentFiltersField;
            }
            set
            {
                this.globalAttachmentFiltersField = value;
            }
        }

        public int ClamAntivirus
        {
            get
            {
                return this.clamAntivirusField;
            }
            set
            {
                this.clamAntivirusField = value;
            }
        }

        public int Spf
        {
            get
            {
                return this.spfField;
            }
            set
            {
                this.spfField = value;
            }
        }

        public int Greylisting
        {
            get
            {
                return this.greylistingField;
            }
            set
            {
                this.greylistingField = value;
            }
        }

        public int ReversePtr
        {
            get
            {
                return this.reversePtrField;
            }
            set
            {
                this.reversePtrField = value;
            }
        }

        public int Dnsbl
        {
            get
            {
                return this.dnsblField;
            }
            set
            {
                this.dnsblField = value;
            }
        }

        public int AddressVerification
        {
            get
            {
                return this.addressVerificationField;
            }
            set
            {
                this.addressVerificationField = value;
            }
        }

        public int GeoIp
        {
            get
            {
                return this.geoIpField;
            }
            set
            {
                this.geoIpField = value;
            }
        }
    }

    /// <summary>
    /// A mailbox account as the IRAdmin user methods exchange it: identity and password,
    /// forwarding, protocol access, last-login data, autoresponder, webmail display, filters, admin
    /// flags and the nine filtering ints shared with DomainGroupRec and MailbagRec. The interface
    /// looks a record up either by RecNo or by UserName with DomainGroup.
    /// </summary>
    [System.SerializableAttribute()]
    public class UserRec
    {

        /// <summary>
        /// Starts at -1, the value SAGetUserRecNo returns when no record matches; GetUserRec and
        /// SAGetUserRec take the zero-based number, so a record built with new points at no
        /// position.
        /// </summary>
        private int recNoField = -1;

        private string userNameField = "";

        private string realNameField = "";

        /// <summary>
        /// _Default is the group the interface protects from SADeleteDomainGroup; a UserRec built
        /// with new belongs there until DomainGroup is set, and per the interface InsertUserRec
        /// still keeps a regular user's insert inside that user's own group.
        /// </summary>
        private string domainGroupField = "_Default";

        private string aliasOfField = "";

        /// <summary>
        /// Password and ConfirmPassword are separate fields and neither property compares them, so
        /// a check that they match has to be done by the caller before the record is sent.
        /// </summary>
        private string passwordField = "";

        private string confirmPasswordField = "";

        private bool disabledField = false;

        /// <summary>
        /// MailboxSize is an int while MailboxUsage is a long; usage starts at -1 rather than 0, so
        /// a fresh record can be told apart from one reporting zero usage.
        /// </summary>
        private int mailboxSizeField = 0;

        private long mailboxUsageField = ((long)(-1));

        /// <summary>
        /// ForwardAddress starts empty with KeepCopies and RemoveAttachments false; the property
        /// stores the address without validating it.
        /// </summary>
        private string forwardAddressField = "";

        private bool keepCopiesField = false;

        private bool removeAttachmentsField = false;

        private bool sameAsLoginField = false;

        private string returnAddressField = "";

        /// <summary>
        /// Sent Items is the default folder name, alongside Inbox below; JunkFolderName, by
        /// contrast, starts empty.
        /// </summary>
        private string sentItemsFolderField = "Sent Items";

        private bool dummyAccountField = false;

        private bool noPop3Field = false;

        private bool noWebField = false;

        private bool noImapField = false;

        private bool noSmtpField = false;

        /// <summary>
        /// Starts false here, whereas DefaultUserRec starts NoRss true.
        /// </summary>
        private bool noRssField = false;

        /// <summary>
        /// This and the other three DateTime fields (last activity, last password change, creation)
        /// all start at DateTime.MinValue, so comparing with DateTime.MinValue tells whether a
        /// value was ever supplied.
        /// </summary>
        private System.DateTime lastLoginDateField = System.DateTime.MinValue;

        /// <summary>
        /// LastLoginProtocol and LastLoginIPAddress start as the literal ??? rather than empty, so
        /// a check for an empty string will not detect an unset value.
        /// </summary>
        private string lastLoginProtocolField = "???";

        private string lastLoginIPAddressField = "???";

        private bool autoresponderEnabledField = false;

        private string autoresponderSubjectField = "Automated Response";

        /// <summary>
        /// This default already ends in CRLF, so the AutoresponderBody getter returns it unchanged;
        /// DefaultUserRec's default body has no trailing CRLF.
        /// </summary>
        private string autoresponderBodyField = "Your messsage has arrived. We will reply as soon as we can\r\n";

        private int autoresponderEncodingField = 0;

        private string autoresponderCharSetField = "us-ascii";

        /// <summary>
        /// Field and property use AutoResponderHours with a capital R, unlike AutoresponderHours in
        /// DefaultUserRec.
        /// </summary>
        private int autoResponderHoursField = 24;

        /// <summary>
        /// WhiteList is one string, not a collection; any splitting into entries happens outside
        /// this type.
        /// </summary>
        private string whiteListField = "";

        private string providerUserKeyField = "";

        private System.DateTime lastActivityDateField = System.DateTime.MinValue;

        private System.DateTime lastPasswordChangedDateField = System.DateTime.MinValue;

        private System.DateTime creationDateField = System.DateTime.MinValue;

        private string alternateEmailField = "";

        private int pageSizeField = 25;

        private int defaultContentTypeField = 0;

        private string defaultCharsetField = "us-ascii";

        private int defaultEncodingField = 0;

        private bool useIFrameField = false;

        private bool useTrashFolderField = false;

        private bool displayMsgCountField = false;

        /// <summary>
        /// Text and attachment filters start disabled with empty filter strings; each Disabled flag
        /// and its filter string are independent fields, so changing one leaves the other as it
        /// was.
        /// </summary>
        private bool textFiltersDisabledField = true;

        private string textFiltersField = "";

        private bool textFiltersCaseSensitiveField = false;

        private bool textFiltersScanBodiesField = false;

        private bool attFiltersDisabledField = true;

        private string attFiltersField = "";

        /// <summary>
        /// UseJunkFolder starts false and JunkFolderName empty; unlike SentItemsFolder and
        /// InboxFolderName, the junk folder has no default name, so enabling it without a name
        /// sends an empty one.
        /// </summary>
        private bool useJunkFolderField = false;

        private string junkFolderNameField = "";

        /// <summary>
        /// ServerAdmin and GroupAdmin both start false and are independent flags; neither property
        /// reads the other.
        /// </summary>
        private bool serverAdminField = false;

        private bool groupAdminField = false;

        /// <summary>
        /// NoGreylisting is a per-user bool beside the int Greylisting below; they are separate
        /// fields and neither property reads the other.
        /// </summary>
        private bool noGreylistingField = false;

        private bool noGlobalFilteringField = false;

        private string inboxFolderNameField = "Inbox";

        /// <summary>
        /// MaxRcptTo and ActualRcptTo both start at 0; nothing in this type keeps ActualRcptTo at
        /// or below MaxRcptTo.
        /// </summary>
        private int maxRcptToField = 0;

        private int actualRcptToField = 0;

        /// <summary>
        /// The nine ints from here through geoIpField carry the same names as in DomainGroupRec and
        /// MailbagRec and all start at 0.
        /// </summary>
        private int globalTextFiltersField = 0;

        private int globalAttachmentFiltersField = 0;

        private int clamAntivirusField = 0;

        private int spfField = 0;

        private int greylistingField = 0;

        private int reversePtrField = 0;

        private int dnsblField = 0;

        private int addressVerificationField = 0;
        private int geoIpField = 0;

        public int RecNo
        {
            get
            {
                return this.recNoField;
            }
            set
            {
                this.recNoField = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.userNameField;
            }
            set
            {
                this.userNameField = value;
            }
        }

        public string RealName
        {
            get
            {
                return this.realNameField;
            }
            set
            {
                this.realNameField = value;
            }
        }

        public string DomainGroup
        {
            get
            {
                return this.domainGroupField;
            }
            set
            {
                this.domainGroupField = value;
            }
        }

        public string AliasOf
        {
            get
            {
                return this.aliasOfField;
            }
            set
            {
                this.aliasOfField = value;
            }
        }

        public string Password
        {
            get
            {
                return this.passwordField;
            }
            set
            {
                this.passwordField = value;
            }
        }

        public string ConfirmPassword
        {
            get
            {
                return this.confirmPasswordField;
            }
            set
            {
                this.confirmPasswordField = value;
            }
        }

        public bool Disabled
        {
            get
            {
                return this.disabledField;
            }
            set
            {
                this.disabledField = value;
            }
        }

        public int MailboxSize
        {
            get
            {
                return this.mailboxSizeField;
            }
            set
            {
                this.mailboxSizeField = value;
            }
        }

        public long MailboxUsage
        {
            get
            {
                return this.mailboxUsageField;
            }
            set
            {
                this.mailboxUsageField = value;
            }
        }

        public string ForwardAddress
        {
            get
            {
                return this.forwardAddressField;
            }
            set
            {
                this.forwardAddressField = value;
            }
        }

        public bool KeepCopies
        {
            get
            {
                return this.keepCopiesField;
            }
            set
            {
                this.keepCopiesField = value;
            }
        }

        public bool RemoveAttachments
        {
            get
            {
                return this.removeAttachmentsField;
            }
            set
            {
                this.removeAttachmentsField = value;
            }
        }

        public bool SameAsLogin
        {
            get
            {
                return this.sameAsLoginField;
            }
            set
            {
                this.sameAsLoginField = value;
            }
        }

        public string ReturnAddress
        {
            get
            {
                return this.returnAddressField;
            }
            set
            {
                this.returnAddressField = value;
            }
        }

        public string SentItemsFolder
        {
            get
            {
                return this.sentItemsFolderField;
            }
            set
            {
                this.sentItemsFolderField = value;
            }
        }

        public bool DummyAccount
        {
            get
            {
                return this.dummyAccountField;
            }
            set
            {
                this.dummyAccountField = value;
            }
        }

        public bool NoPop3
        {
            get
            {
                return this.noPop3Field;
            }
            set
            {
                this.noPop3Field = value;
            }
        }

        public bool NoWeb
        {
            get
            {
                return this.noWebField;
            }
            set
            {
                this.noWebField = value;
            }
        }

        public bool NoImap
        {
            get
            {
                return this.noImapField;
            }
            set
            {
                this.noImapField = value;
            }
        }

        public bool NoSmtp
        {
            get
            {
                return this.noSmtpField;
            }
            set
            {
                this.noSmtpField = value;
            }
        }

        public bool NoRss
        {
            get
            {
                return this.noRssField;
            }
            set
            {
                this.noRssField = value;
            }
        }

        /// <summary>
        /// LastLoginDateTime is backed by lastLoginDateField; formatters that write private fields
        /// use the field name, property-based ones use LastLoginDateTime.
        /// </summary>
        public System.DateTime LastLoginDateTime
        {
            get
            {
                return this.lastLoginDateField;
            }
            set
            {
                this.lastLoginDateField = value;
            }
        }

        public string LastLoginProtocol
        {
            get
            {
                return this.lastLoginProtocolField;
            }
            set
            {
                this.lastLoginProtocolField = value;
            }
        }

        public string LastLoginIPAddress
        {
            get
            {
                return this.lastLoginIPAddressField;
            }
            set
            {
                this.lastLoginIPAddressField = value;
            }
        }

        public bool AutoresponderEnabled
        {
            get
            {
                return this.autoresponderEnabledField;
            }
            set
            {
                this.autoresponderEnabledField = value;
            }
        }

        public string AutoresponderSubject
        {
            get
            {
                return this.autoresponderSubjectField;
            }
            set
            {
                this.autoresponderSubjectField = value;
            }
        }

        /// <summary>
        /// The only property in these types whose getter differs from its field: reading it always
        /// yields text ending in CRLF, while the stored field keeps exactly what was set.
        /// </summary>
        public string AutoresponderBody
        {
            get
            {
                // Only the full CRLF pair counts: "Back Monday" reads as "Back Monday\r\n",
                // "Thanks\r\n" reads unchanged, and "Hi\n" reads as "Hi\n\r\n". EndsWith is called
                // on the stored value, so the body must be non-null when read.
                if (!this.autoresponderBodyField.EndsWith("\r\n"))
                {
                    return this.autoresponderBodyField + "\r\n";
                }
                return this.autoresponderBodyField;
            }
            // Stores the value as given, so a body set without CRLF stays that way in the field
            // and a field-based formatter writes it without the ending the getter adds.
            set
            {
                this.autoresponderBodyField = value;
            }
        }

        public int AutoresponderEncoding
        {
            get
            {
                return this.autoresponderEncodingField;
            }
            set
            {
                this.autoresponderEncodingField = value;
            }
        }

        /// <summary>
        /// The public name is AutoresponderCharset while the backing field is
        /// autoresponderCharSetField, the same pairing as in DefaultUserRec.
        /// </summary>
        public string AutoresponderCharset
        {
            get
            {
                return this.autoresponderCharSetField;
            }
            set
            {
                this.autoresponderCharSetField = value;
            }
        }

        public int AutoResponderHours
        {
            get
            {
                return this.autoResponderHoursField;
            }
            set
            {
                this.autoResponderHoursField = value;
            }
        }

        public string WhiteList
        {
            get
            {
                return this.whiteListField;
            }
            set
            {
                this.whiteListField = value;
            }
        }

        public string ProviderUserKey
        {
            get
            {
                return this.providerUserKeyField;
            }
            set
            {
                this.providerUserKeyField = value;
            }
        }

        public System.DateTime LastActivityDate
        {
            get
            {
                return this.lastActivityDateField;
            }
            set
            {
                this.lastActivityDateField = value;
            }
        }

        public System.DateTime LastPasswordChangedDate
        {
            get
            {
                return this.lastPasswordChangedDateField;
            }
            set
            {
                this.lastPasswordChangedDateField = value;
            }
        }

        public System.DateTime CreationDate
        {
            get
            {
                return this.creationDateField;
            }
            set
            {
                this.creationDateField = value;
            }
        }

        public string AlternateEmail
        {
            get
            {
                return this.alternateEmailField;
            }
            set
            {
                this.alternateEmailField = value;
            }
        }

        public int PageSize
        {
            get
            {
                return this.pageSizeField;
            }
            set
            {
                this.pageSizeField = value;
            }
        }

        public int DefaultContentType
        {
            get
            {
                return this.defaultContentTypeField;
            }
            set
            {
                this.defaultContentTypeField = value;
            }
        }

        public string DefaultCharset
        {
            get
            {
                return this.defaultCharsetField;
            }
            set
            {
                this.defaultCharsetField = value;
            }
        }

        public int DefaultEncoding
        {
            get
            {
                return this.defaultEncodingField;
            }
            set
            {
                this.defaultEncodingField = value;
            }
        }

        public bool UseIFrame
        {
            get
            {
                return this.useIFrameField;
            }
            set
            {
                this.useIFrameField = value;
            }
        }

        public bool UseTrashFolder
        {
            get
            {
                return this.useTrashFolderField;
            }
            set
            {
                this.useTrashFolderField = value;
            }
        }

        public bool DisplayMsgCount
        {
            get
            {
                return this.displayMsgCountField;
            }
            set
            {
                this.displayMsgCountField = value;
            }
        }

        public bool TextFiltersDisabled
        {
            get
            {
                return this.textFiltersDisabledField;
            }
            set
            {
                this.textFiltersDisabledField = value;
            }
        }

        public string TextFilters
        {
            get
            {
                return this.textFiltersField;
            }
            set
            {
                this.textFiltersField = value;
            }
        }

        public bool TextFiltersCaseSensitive
        {
            get
            {
                return this.textFiltersCaseSensitiveField;
            }
            set
            {
                this.textFiltersCaseSensitiveField = value;
            }
        }

        public bool TextFiltersScanBodies
        {
            get
            {
                return this.textFiltersScanBodiesField;
            }
            set
            {
                this.textFiltersScanBodiesField = value;
            }
        }

        public bool AttFiltersDisabled
        {
            get
            {
                return this.attFiltersDisabledField;
            }
            set
            {
                this.attFiltersDisabledField = value;
            }
        }

        public string AttFilters
        {
            get
            {
                return this.attFiltersField;
            }
            set
            {
                this.attFiltersField = value;
            }
        }

        public bool UseJunkFolder
        {
            get
            {
                return this.useJunkFolderField;
            }
            set
            {
                this.useJunkFolderField = value;
            }
        }

        public string JunkFolderName
        {
            get
            {
                return this.junkFolderNameField;
            }
            set
            {
                this.junkFolderNameField = value;
            }
        }

        public bool ServerAdmin
        {
            get
            {
                return this.serverAdminField;
            }
            set
            {
                this.serverAdminField = value;
            }
        }

        public bool GroupAdmin
        {
            get
            {
                return this.groupAdminField;
            }
            set
            {
                this.groupAdminField = value;
            }
        }

        public bool NoGreylisting
        {
            get
            {
                return this.noGreylistingField;
            }
            set
            {
                this.noGreylistingField = value;
            }
        }

        public bool NoGlobalFiltering
        {
            get
            {
                return this.noGlobalFilteringField;
            }
            set
            {
                this.noGlobalFilteringField = value;
            }
        }

        public string InboxFolderName
        {
            get
            {
                return this.inboxFolderNameField;
            }
            set
            {
                this.inboxFolderNameField = value;
            }
        }

        public int MaxRcptTo
        {
            get
            {
                return this.maxRcptToField;
            }
            set
            {
                this.maxRcptToField = value;
            }
        }

        public int ActualRcptTo
        {
            get
            {
                return this.actualRcptToField;
            }
            set
            {
                this.actualRcptToField = value;
            }
        }

        public int GlobalTextFilters
        {
            get
            {
                return this.globalTextFiltersField;
            }
            set
            {
                this.globalTextFiltersField = value;
            }
        }

        public int GlobalAttachmentFilters
        {
            get
            {
                return this.globalAttachmentFiltersField;
            }
            set
            {
                this.globalAttachmentFiltersField = value;
            }
        }

        public int ClamAntivirus
        {
            get
            {
                return this.clamAntivirusField;
            }
            set
            {
                this.clamAntivirusField = value;
            }
        }

        public int Spf
        {
            get
            {
                return this.spfField;
            }
            set
            {
                this.spfField = value;
            }
        }

        public int Greylisting
        {
            get
            {
                return this.greylistingField;
            }
            set
            {
                this.greylistingField = value;
            }
        }

        public int ReversePtr
        {
            get
            {
                return this.reversePtrField;
            }
            set
            {
                this.reversePtrField = value;
            }
        }

        public int Dnsbl
        {
            get
            {
                return this.dnsblField;
            }
            set
            {
                this.dnsblField = value;
            }
        }

        public int AddressVerification
        {
            get
            {
                return this.addressVerificationField;
            }
            set
            {
                this.addressVerificationField = value;
            }
        }

        public int GeoIp
        {
            get
            {
                return this.geoIpField;
            }
            set
            {
                this.geoIpField = value;
            }
        }
    }
}
#pragma warning restore 1591
