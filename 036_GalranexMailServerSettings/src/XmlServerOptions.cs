namespace Galranex.MailServer.Settings
{
    using System;
    using System.Xml;
    using System.IO;
    using Galranex.MailServer.SettingsInterfaces;
    /// <summary>
    /// XmlServerOptions is a local representation of the ServerOptions.xml file
    /// </summary>
    public class XmlServerOptions : IServerOptions
    {
        /// <summary>
        /// Settings that FillData and Update do not name keep their initializer values on each new
        /// object and change only through their properties. A setting added to the file has to be
        /// added to both methods under the same element name.
        /// </summary>
        private bool disableSmtp = false;
        //general logging setting for smtp, not for individual accounts
        //this can be overridded in an account
        private bool logSmtp = true;
        /// <summary>
        /// 25 is the standard SMTP port.
        /// </summary>
        private int smtpPort = 25;
        //secondary listener is a second to listen to to non-relay listening
        private bool disableSecondarySmtp = true;
        private bool logSecondarySmtp = true;
        /// <summary>
        /// 587 is the standard message submission port.
        /// </summary>
        private int secondarySmtpPort = 587;
        //general pop disable setting
        private bool disablePop = false;
        //general logging setting for pop, not for individual accounts
        //this can be overridded in an account
        private bool logPop = false;
        /// <summary>
        /// 110 is the standard POP3 port.
        /// </summary>
        private int popPort = 110;
        //general imap disable setting
        private bool disableImap = false;
        //general logging setting for imap, not for individual accounts
        //this can be overridded in an account
        private bool logImap = false;
        /// <summary>
        /// 143 is the standard IMAP port.
        /// </summary>
        private int imapPort = 143;
        //include the search list within the results
        private bool imapSearchList = true;
        //general web disable setting
        private bool disableWeb = true;
        //general logging setting for web, not for individual accounts
        //this can be overridded in an account
        private bool logWeb = false;
        /// <summary>
        /// 80 is the standard HTTP port.
        /// </summary>
        private int webPort = 80;
        private bool disableDelivery = false;
        //general logging setting for deliveries, not for individual mails
        private bool logDelivery = true;
        //this suspends or allow remote deliveries
        private bool allowRemoteDelivery = false;
        // number of attempts when delivering a message
        private int deliveryAttempts = 10;
        //number of attempts when delivering a bounce message
        private int bounceDeliveryAttempts = 2;
        // the number of minutes between attempts
        private int deliveryInterval = 10;
        // each time the attempt fails the delivery-attemp duration increases by this value
        private int deliveryIntervalIncrement = 2;
        // number of times a delivery must fail before sending warning
        private int deliveryWarningsAfter = 5;
        //max delivery threads
        // 0 means no limit
        private int maxDeliveryThreads=3;
        //strict smtp ensures the server is following the smtp protocol strictly when transmitting 
        private bool strictSmtp=true;
        /// <summary>
        /// Comma-separated list of DNS servers. CurrentDnsServer returns the first entry, and
        /// RotateDns moves that entry to the end and saves the file.
        /// </summary>
        private string dnsServers="";
        // each DNS access is cached for next access
        private bool cacheDnsData= false;
        private string localHost= "";
        private string bouncesFrom= "";
        private string smtpGreeting="";
        //number of seconds allowed for a complete smtp login and transaction
        private int smtpLoginTimeout=30;
        //after this number of seconds the smtp session becomes pop
        private int smtpPopTimeout=30;
        private int dnsTimeout=10;
        //indicates the general setting for logging to file, this cannot be overriden in accounts
        private bool logToFile=true;
        //log lines will be written in this format
        private string logDateTimeFormat="dd-MM-yy HH:mm:ss";
        //indicates the general setting for logging on screen, this cannot be overriden in accounts
        private bool logOnScreen=true;
        //cleanup the databases
        private bool cleanUpDatabases=true;
        //keep a copy of the message on disk 
        private bool keepOutboxItems=false;
        //ensure that when the message is received, the user will get a confirmation instead of waiting for the message to be delivered
        //by allowing this functionality some sort of check of the messages (spam check for example) must be disabled
        private bool fastReceive=false;
        //allow smtp authentication
        private bool enableSmtpAuthentication=true;
        //use pop3 credentials during smtp authentication. If disabled the three below options are taken in account
        private bool authUsePop3Credentials=true;
        //user name to authenticate when smtp authentication is sent
        private string authUserName="";
        //password to authenticate when smtp authentication is sent
        private string authPassword="";
        //if this option is enabled all succesfull pop logins will be remembered for future smtp ops
        //but only for a number of minutes specified by pbsValidityPeriod 
        private bool enablePopBeforeSmtp=false;
        private int pbsValidityInterval=10;
        //enable the allowed.txt file functionality
        private bool enableAllowedOnlyAddresses=false;
        //enable the trusted.txt file functionality
        private bool enableTrustedAddresses=false;
        //enable the banned.txt file functionality
        private bool enableBannedAddresses=false;
        //enable spf security
        private bool enableSpf=false;
        //spf option
        private int spfOption=0;
        private bool spfFail=true;
        private bool spfSoftFail=false;
        private bool spfInconclusive=false;
        private bool spfDoNotReject=false;
        //enable checking domain keys
        private bool checkDomainKeys=false;
        //require reverse ptr records
        private bool requireReversePtr=false;
        private bool requireReversePtrMatching=false;
        //enable lockout functionnality
        private bool enableLockout=false;
        //invalid login counts
        private int lockoutErrorsCount=10;
        //period between two consecutive invalid logins
        private int lockoutGracePeriod=1; 
        //how long to lock accounts when the number of allowed errors has been reached
        private int lockoutPeriod=30;
        //add Xenvelope headers to incoming mail
        private bool xEnvelope=true;
        //add Xauthenticated user headers to incoming mail
        private bool xAuthenticatedUser=true;
        //instead of disabling authentication recipients use the option below to remove authentication commands
        private bool hidePasswords=true;
        //when IPHome is specified, messages sent by local to this IP, i.e.: processing IPHome as LOCALAddress
        private string ipHome="";
        //outgoing ip will specify the source IP for all transmissions over SMTP protocol
        private string outgoingIp="";
        private bool includeFromCountryHeader=false;  
        /// <summary>
        /// Stored exactly as set. The CountryList property strips spaces when read.
        /// </summary>
        private string countryList="";
        //indicates if we should exclude the countries from the list above
        private int excludeCountries=0;
        //by default there is no limit, we are set to false
        //the message submitted size must be not greater than the value specified!
        private int maxAllowedMessageSize=0;
        //use specific character set when it is not present!
        private string defaultCharSet="";
        //include paranoic pop3 functionality!
        private bool enableParanoid=false;
        //force the user name in pop to be ParanoicId and not just ParanoicID. This is necessary
        //in case two or more servers reside on the same machine!
        private bool useParanoidAccounts=false;
        //keep track of message deliveries and receptions
        private bool enableUserStatistics=false;
        //If this is enabled the server will call SimpleReceive instead of TryToDeliver which is more complex
        //and does more operations on the submitted message 
        //Simple Receive will copy the message from inbox into outbox
        private bool simpleReceive=true;
        //disables communicating over .Net remoting
        private bool disableRemoting=true;
        //logRemoting is a general logging setting for .Net Remoting
        private bool logRemoting=false;
        //remotingPort indicates the number where the listening call will reside
        private int remotingPort=6060;
        //when external access over internet will happen it is nice if we can specify the url
        private string remotingUrl="RemoteAccess";
        //when external application call us we need a password to recognize that is him
        private string remotingPassword="";
        //bounceOriginalSize indicates the original size returned with a nll-response
        private int bounceOriginalSize=1;
        //0 is specified for no usage limitation constraints!
        //permitted daily usage values
        //Maximum smtp messages sent 
        private int smtpLimit=0;
        //Maximum secondary smtp messages sent 
        private int secSmtpLimit=0;
        //Maximum imap requests per day
        private int imapLimit=0;
        //Maximum emails retrieved per day
        private int popLimit=0;
        // specifies password lenght; 
        private int pwdMinLength=0;
        // specifies the minimum charsUpperCase, chars lowercase, digits, or special characters 
        // in a password
        // Values used:
        // u or U for capital (upper) case letters,
        // l or L for small (lower) case letters,
        // d or D for digits
        // s or S for special characters
        private string pwdRequiredChars="";
        //the delivery queue will be processed after each deliveryQueuePeriod seconds
        private int deliveryQueuePeriod=3;
        //passwords are hased when saved
        private bool hashPasswords=true;
        //specifies the maximum rcpts to message can have
        // everything beyond the number entered here is ignored
        private int maxRcptTo=0;
        //specifies the duration of the web authentication token
        private int webTokenExpiry=30;
        //The maximum number of lines to be displayed in admin tool when listing logs
        private int numberOfLogLines=0;
        //create a different file each hour of the day when logging to file
        private bool hourlyLogs=false;
        //check routing for incoming messages
        private bool checkRouting=false;
        //use broadcast account to receive a copy of all messages that go out or come in !
        private string broadcastAccount="";
        //use clamAV antiVirus program to scan messages
        private bool clamAVEnabled=false;
        //use the first Limit bytes from the mail message itself to scan
        private int clamAVLimit=0;
        //use the path specified below to ensure we use the right exe application for scanning
        private string clamAVPath="";
        // Check if the domain name specified in MAIL FROM and RCPT TO commands exist in DNS
        private bool checkDomainNames=true;
        // connection monitor update frequency
        private int connMonFreq=30;
        //send size extension to clients so they know the maximum that can be sent
        private bool useSize=true;
        // smtp support for dsn extension
        private bool useDsn=true;
        // smtp support for authentication commands
        private bool useAuth=true;
        // smtp support for chunking commands
        private bool useChunking=true;
        // smtp support for vrfy command
        private bool useVrfy=false;
        // smtp support for etrn command
        private bool useEtrn=true;
        // smtp support for pipelining commands
        private bool usePipelining=false;
        // specifies a maximum limit of messages in outbox.
        // when full, the server will await until outgoing is freed. 
        // this mechanism guarantees a protection for the machine beginning to perform low memory
        private int maxOutboxMessages=0;
        // pop and imap uses that prefix for shared folders request!
        private string sharedFolderPrefix="Shared";
        //imap separator, Strongly recommended is to check using a client before changing this setting!
        private char imapSeparator='.';
        //allows specification of specific domains or complete IPs to be excluded from All PTR Checks!
        private string ptrExceptions="";
        //the buffered imap variable disable the imap notification engine that affects slightly the performance!
        private bool bufferedImap=false;
        //enable greate security flexibility allowing trusted addresses that don't need to pass smtp checks!
        private bool trustedSendersEnabled=false;
        //trusted Senders!
        private string trustedSenders="";
        //enable check received headers that are incoming from outside world
        private bool checkReceivedHeaders=false;
        private int smtpReceiveMethod=0;
        //smtp secure mode
        private bool disableSmtpStartTls=false;
        private bool disableSecSmtpStartTls=false;
        //other server secure support
        private bool disablePopStartTls=false;
        private bool disableImapStartTls=false;
        //end of smtp secure mode
        //certificate based authentication
        private string certFileName;
        /// <summary>
        /// certFileName and this field have no initializer, so they are null until set, unlike the
        /// other string settings, which start empty.
        /// </summary>
        private string certFilePassword;
        //certificate serial number
        private string certSerialNumber="";
        //if remote servers support start tls enable the following setting!
        //this setting forces encryption whenever appropriate
        private bool useStartTlsForDelivery=false;
        //enable optimized delivery improving message delivery performance!
        private bool optimizedDelivery=false;
        //allow pinging remote servers to measure their reply speed in milliseconds!
        private bool allowPinging=true;
        //suspend delivery from within server!
        private bool deliveryIsSuspended=false;
        //secure smtp enabled option
        private bool enableSecureSmtp=false;
        //secure smtp listen port
        public int secureSmtpPort=465;
        //secure pop3 enabled option
        private bool enableSecurePop3=false;
        //secure pop3 listen port
        public int securePop3Port=995;
        //secure imap enabled option
        private bool enableSecureImap=false;
        //secure imap listen port
        private int secureImapPort=993;
        //imap idle timeout, the idle command returns after this number of minutes. 
        //the client will reissue another idle command automatically
        private int imapIdleTimeout=30;
        //incoming support for TLS 1.0 sessions!
        private bool inTls1=true;
        //incoming support for TLS 1.1 sessions!
        private bool inTls11=true;
        //incoming support for TLS 1.2 sessions!
        private bool inTls12=true;
        //outgoing support for TLS 1.0 sessions!
        private bool outTls1=true;
        //outgoing support for TLS 1.1 sessions!
        private bool outTls11=true;
        //outgoing support for TLS 1.2 sessions!
        private bool outTls12=true;
        //imap login disabled handler!
        //if true don't use login command, rather use authenticate command!
        private bool imapLoginDisabled=true;
        //smtp norelay on primary listening ports!
        private bool smtpNoRelay=false;
        //allow only secure smtp on primary listening ports!
        private bool onlySecureSmtp=false;
        //allow only secure pop3 on primary listening ports!
        private bool onlySecurePop3=false;
        //smtp settings that enables delivery of remote MX messages!
        private bool useMXService=true;
        //soundex handler!
        private bool useSoundex=false;
        //location service!
        //if a valid key is written in the textbox below the service will be capable of resolving IP addresses
        //into countries and log them for easier browsing!
        private string geolocationAPIKey="";
        private bool geolocationSecure=false;

        public bool DisableSmtp
        {
            get { return this.disableSmtp; }
            set { this.disableSmtp = value; }
        }

        public bool LogSmtp
        {
            get { return this.logSmtp; }
            set { this.logSmtp = value; }
        }

        public int SmtpPort
        {
            get { return this.smtpPort; }
            set { this.smtpPort = value; }
        }

        public bool DisableSecondarySmtp
        {
            get { return this.disableSecondarySmtp; }
            set { this.disableSecondarySmtp = value; }
        }

        public bool LogSecondarySmtp
        {
            get { return this.logSecondarySmtp; }
            set { this.logSecondarySmtp = value; }
        }

        public int SecondarySmtpPort
        {
            get { return this.secondarySmtpPort; }
            set { this.secondarySmtpPort = value; }
        }

        public bool DisablePop
        {
            get { return this.disablePop; }
            set { this.disablePop = value; }
        }

        public bool LogPop
        {
            get { return this.logPop; }
            set { this.logPop = value; }
        }

        public int PopPort
        {
            get { return this.popPort; }
            set { this.popPort = value; }
        }

        public bool DisableImap
        {
            get { return this.disableImap; }
            set { this.disableImap = value; }
        }

        public bool LogImap
        {
            get { return this.logImap; }
            set { this.logImap = value; }
        }

        public int ImapPort
        {
            get { return this.imapPort; }
            set { this.imapPort = value; }
        }

        public bool ImapSearchList
        {
            get { return this.imapSearchList; }
            set { this.imapSearchList = value; }
        }

        public bool DisableWeb
        {
            get { return this.disableWeb; }
            set { this.disableWeb = value; }
        }

        public bool LogWeb
        {
            get { return this.logWeb; }
            set { this.logWeb = value; }
        }

        public int WebPort
        {
            get { return this.webPort; }
            set { this.webPort = value; }
        }

        public bool DisableDelivery
        {
            get { return this.disableDelivery; }
            set { this.disableDelivery = value; }
        }

        public bool LogDelivery
        {
            get { return this.logDelivery; }
            set { this.logDelivery = value; }
        }

        public bool AllowRemoteDelivery
        {
            get { return this.allowRemoteDelivery; }
            set { this.allowRemoteDelivery = value; }
        }

        public int DeliveryAttempts
        {
            get { return this.deliveryAttempts; }
            set { this.deliveryAttempts = value; }
        }

        public int BounceDeliveryAttempts
        {
            get { return this.bounceDeliveryAttempts; }
            set { this.bounceDeliveryAttempts = value; }
        }

        public int DeliveryInterval
        {
            get { return this.deliveryInterval; }
            set { this.deliveryInterval = value; }
        }

        public int DeliveryIntervalIncrement
        {
            get { return this.deliveryIntervalIncrement; }
            set { this.deliveryIntervalIncrement = value; }
        }

        public int DeliveryWarningsAfter
        {
            get { return this.deliveryWarningsAfter; }
            set { this.deliveryWarningsAfter = value; }
        }

        public int MaxDeliveryThreads
        {
            get { return this.maxDeliveryThreads; }
            set { this.maxDeliveryThreads = value; }
        }

        public bool StrictSmtp
        {
            get { return this.strictSmtp; }
            set { this.strictSmtp = value; }
        }

        public string DnsServers
        {
            get { return this.dnsServers; }
            set { this.dnsServers = value; }
        }

        /// <summary>
        /// The first server in the dns servers collection
        /// </summary>
        public string CurrentDnsServer
        {
            get
            {
                // A null or empty list returns "" instead of throwing from Split.
                if (string.IsNullOrEmpty(this.dnsServers)) return "";

                string[] servers = this.dnsServers.Split(',');
                // Only the first comma-separated entry is used, trimmed of spaces: "a, b" gives
                // "a". RotateDns changes which entry this is.
                return servers[0].Trim();
            }
        }

        public string LocalHost
        {
            get { return this.localHost; }
            set { this.localHost = value; }
        }

        public string BouncesFrom
        {
            get { return this.bouncesFrom; }
            set { this.bouncesFrom = value; }
        }

        public string SmtpGreeting
        {
            get { return this.smtpGreeting; }
            set { this.smtpGreeting = value; }
        }

        public int SmtpLoginTimeout
        {
            get { return this.smtpLoginTimeout; }
            set { this.smtpLoginTimeout = value; }
        }

        public int SmtpPopTimeout
        {
            get { return this.smtpPopTimeout; }
            set { this.smtpPopTimeout = value; }
        }

        public int DnsTimeout
        {
            get { return this.dnsTimeout; }
            set { this.dnsTimeout = value; }
        }

        public bool LogToFile
        {
            get { return this.logToFile; }
            set { this.logToFile = value; }
        }

        public string LogDateTimeFormat
        {
            get { return this.logDateTimeFormat; }
            set { this.logDateTimeFormat = value; }
        }

        public bool LogOnScreen
        {
            get { return this.logOnScreen; }
            set { this.logOnScreen = value; }
        }

        public bool CleanUpDatabases
        {
            get { return this.cleanUpDatabases; }
            set { this.cleanUpDatabases = value; }
        }

        public bool KeepOutboxItems
        {
            get { return this.keepOutboxItems; }
            set { this.keepOutboxItems = value; }
        }

        public bool FastReceive
        {
            get { return this.fastReceive; }
            set { this.fastReceive = value; }
        }

        public bool EnableSmtpAuthentication
        {
            get { return this.enableSmtpAuthentication; }
            set { this.enableSmtpAuthentication = value; }
        }

        public bool AuthUsePop3Credentials
        {
            get { return this.authUsePop3Credentials; }
            set { this.authUsePop3Credentials = value; }
        }

        public string AuthUserName
        {
            get { return this.authUserName; }
            set { this.authUserName = value; }
        }

        public string AuthPassword
        {
            get { return this.authPassword; }
            set { this.authPassword = value; }
        }

        public bool EnablePopBeforeSmtp
        {
            get { return this.enablePopBeforeSmtp; }
            set { this.enablePopBeforeSmtp = value; }
        }

        public int PbsValidityInterval
        {
            get { return this.pbsValidityInterval; }
            set { this.pbsValidityInterval = value; }
        }

        public bool EnableAllowedOnlyAddresses
        {
            get { return this.enableAllowedOnlyAddresses; }
            set { this.enableAllowedOnlyAddresses = value; }
        }

        public bool EnableTrustedAddresses
        {
            get { return this.enableTrustedAddresses; }
            set { this.enableTrustedAddresses = value; }
        }

        public bool EnableBannedAddresses
        {
            get { return this.enableBannedAddresses; }
            set { this.enableBannedAddresses = value; }
        }

        public bool EnableSpf
        {
            get { return this.enableSpf; }
            set { this.enableSpf = value; }
        }

        public int SpfOption
        {
            get { return this.spfOption; }
            set { this.spfOption = value; }
        }

        public bool SpfFail
        {
            get { return this.spfFail; }
            set { this.spfFail = value; }
        }

        public bool SpfSoftFail
        {
            get { return this.spfSoftFail; }
            set { this.spfSoftFail = value; }
        }

        public bool SpfInconclusive
        {
            get { return this.spfInconclusive; }
            set { this.spfInconclusive = value; }
        }

        public bool SpfDoNotReject
        {
            get { return this.spfDoNotReject; }
            set { this.spfDoNotReject = value; }
        }

        public bool CheckDomainKeys
        {
            get { return this.checkDomainKeys; }
            set { this.checkDomainKeys = value; }
        }

        public bool RequireReversePtr
        {
            get { return this.requireReversePtr; }
            set { this.requireReversePtr = value; }
        }

        public bool RequireReversePtrMatching
        {
            get { return this.requireReversePtrMatching; }
            set { this.requireReversePtrMatching = value; }
        }

        public bool EnableLockout
        {
            get { return this.enableLockout; }
            set { this.enableLockout = value; }
        }

        public int LockoutErrorsCount
        {
            get { return this.lockoutErrorsCount; }
            set { this.lockoutErrorsCount = value; }
        }

        public int LockoutGracePeriod
        {
            get { return this.lockoutGracePeriod; }
            set { this.lockoutGracePeriod = value; }
        }

        public int LockoutPeriod
        {
            get { return this.lockoutPeriod; }
            set { this.lockoutPeriod = value; }
        }

        public bool XEnvelope
        {
            get { return this.xEnvelope; }
            set { this.xEnvelope = value; }
        }

        public bool XAuthenticatedUser
        {
            get { return this.xAuthenticatedUser; }
            set { this.xAuthenticatedUser = value; }
        }

        public bool HidePasswords
        {
            get { return this.hidePasswords; }
            set { this.hidePasswords = value; }
        }

        public string IpHome
        {
            get { return this.ipHome; }
            set { this.ipHome = value; }
        }

        public string OutgoingIp
        {
            get { return this.outgoingIp; }
            set { this.outgoingIp = value; }
        }

        public bool CacheDnsData
        {
            get { return this.cacheDnsData; }
            set { this.cacheDnsData = value; }
        }

        public bool IncludeFromCountryHeader
        {
            get { return this.includeFromCountryHeader; }
            set { this.includeFromCountryHeader = value; }
        }

        /// <summary>
        /// The country list without any spaces
        /// </summary>
        public string CountryList
        {
            // Spaces are removed on every read, not when the value is stored. Example: a stored
            // "US, DE , FR" is returned as "US,DE,FR", while Update still saves the text as it was
            // set.
            get { return this.countryList.Replace(" ", ""); }
            set { this.countryList = value; }
        }

        public int ExcludeCountries
        {
            get { return this.excludeCountries; }
            set { this.excludeCountries = value; }
        }

        public int MaxAllowedMessageSize
        {
            get { return this.maxAllowedMessageSize; }
            set { this.maxAllowedMessageSize = value; }
        }

        public string DefaultCharSet
        {
            get { return this.defaultCharSet; }
            set { this.defaultCharSet = value; }
        }

        public bool EnableParanoid
        {
            get { return this.enableParanoid; }
            set { this.enableParanoid = value; }
        }

        public bool UseParanoidAccounts
        {
            get { return this.useParanoidAccounts; }
            set { this.useParanoidAccounts = value; }
        }

        public bool EnableUserStatistics
        {
            get { return this.enableUserStatistics; }
            set { this.enableUserStatistics = value; }
        }

        public bool SimpleReceive
        {
            get { return this.simpleReceive; }
            set { this.simpleReceive = value; }
        }

        public bool DisableRemoting
        {
            get { return this.disableRemoting; }
            set { this.disableRemoting = value; }
        }

        public bool LogRemoting
        {
            get { return this.logRemoting; }
            set { this.logRemoting = value; }
        }

        public int RemotingPort
        {
            get { return this.remotingPort; }
            set { this.remotingPort = value; }
        }

        public string RemotingUrl
        {
            get { return this.remotingUrl; }
            set { this.remotingUrl = value; }
        }

        public string RemotingPassword
        {
            get { return this.remotingPassword; }
            set { this.remotingPassword = value; }
        }

        public int BounceOriginalSize
        {
            get { return this.bounceOriginalSize; }
            set { this.bounceOriginalSize = value; }
        }

        public int SmtpLimit
        {
            get { return this.smtpLimit; }
            set { this.smtpLimit = value; }
        }

        public int SecSmtpLimit
        {
            get { return this.secSmtpLimit; }
            set { this.secSmtpLimit = value; }
        }

        public int ImapLimit
        {
            get { return this.imapLimit; }
            set { this.imapLimit = value; }
        }

        public int PopLimit
        {
            get { return this.popLimit; }
            set { this.popLimit = value; }
        }

        public int PwdMinLength
        {
            get { return this.pwdMinLength; }
            set { this.pwdMinLength = value; }
        }

        public string PwdRequiredChars
        {
            get { return this.pwdRequiredChars; }
            set { this.pwdRequiredChars = value; }
        }

        public int DeliveryQueuePeriod
        {
            get { return this.deliveryQueuePeriod; }
            set { this.deliveryQueuePeriod = value; }
        }

        public bool HashPasswords
        {
            get { return this.hashPasswords; }
            set { this.hashPasswords = value; }
        }

        public int MaxRcptTo
        {
            get { return this.maxRcptTo; }
            set { this.maxRcptTo = value; }
        }

        public int WebTokenExpiry
        {
            get { return this.webTokenExpiry; }
            set { this.webTokenExpiry = value; }
        }

        public int NumberOfLogLines
        {
            get { return this.numberOfLogLines; }
            set { this.numberOfLogLines = value; }
        }

        public bool HourlyLogs
        {
            get { return this.hourlyLogs; }
            set { this.hourlyLogs = value; }
        }

        public bool CheckRouting
        {
            get { return this.checkRouting; }
            set { this.checkRouting = value; }
        }

        public string BroadcastAccount
        {
            get { return this.broadcastAccount; }
            set { this.broadcastAccount = value; }
        }

        public bool ClamAVEnabled
        {
            get { return this.clamAVEnabled; }
            set { this.clamAVEnabled = value; }
        }

        public int ClamAVLimit
        {
            get { return this.clamAVLimit; }
            set { this.clamAVLimit = value; }
        }

        public string ClamAVPath
        {
            get { return this.clamAVPath; }
            set { this.clamAVPath = value; }
        }

        public bool CheckDomainNames
        {
            get { return this.checkDomainNames; }
            set { this.checkDomainNames = value; }
        }

        public int ConnMonFreq
        {
            get { return this.connMonFreq; }
            set { this.connMonFreq = value; }
        }

        public bool UseSize
        {
            get { return this.useSize; }
            set { this.useSize = value; }
        }

        public bool UseDsn
        {
            get { return this.useDsn; }
            set { this.useDsn = value; }
        }

        public bool UseAuth
        {
            get { return this.useAuth; }
            set { this.useAuth = value; }
        }

        public bool UseChunking
        {
            get { return this.useChunking; }
            set { this.useChunking = value; }
        }

        public bool UseVrfy
        {
            get { return this.useVrfy; }
            set { this.useVrfy = value; }
        }

        public bool UseEtrn
        {
            get { return this.useEtrn; }
            set { this.useEtrn = value; }
        }

        public bool UsePipelining
        {
            get { return this.usePipelining; }
            set { this.usePipelining = value; }
        }

        public int MaxOutboxMessages
        {
            get { return this.maxOutboxMessages; }
            set { this.maxOutboxMessages = value; }
        }

        public string SharedFolderPrefix
        {
            get { return this.sharedFolderPrefix; }
            set { this.sharedFolderPrefix = value; }
        }

        public char ImapSeparator
        {
            get { return this.imapSeparator; }
            set { this.imapSeparator = value; }
        }

        public string PtrExceptions
        {
            get { return this.ptrExceptions; }
            set { this.ptrExceptions = value; }
        }

        public bool BufferedImap
        {
            get { return this.bufferedImap; }
            set { this.bufferedImap = value; }
        }

        public bool TrustedSendersEnabled
        {
            get { return this.trustedSendersEnabled; }
            set { this.trustedSendersEnabled = value; }
        }

        public string TrustedSenders
        {
            get { return this.trustedSenders; }
            set { this.trustedSenders = value; }
        }

        public bool CheckReceivedHeaders
        {
            get { return this.checkReceivedHeaders; }
            set { this.checkReceivedHeaders = value; }
        }

        public int SmtpReceiveMethod
        {
            get { return this.smtpReceiveMethod; }
            set { this.smtpReceiveMethod = value; }
        }

        public bool DisableSmtpStartTls
        {
            get { return this.disableSmtpStartTls; }
            set { this.disableSmtpStartTls = value; }
        }

        public bool DisableSecSmtpStartTls
        {
            get { return this.disableSecSmtpStartTls; }
            set { this.disableSecSmtpStartTls = value; }
        }

        public bool DisablePopStartTls
        {
            get { return this.disablePopStartTls; }
            set { this.disablePopStartTls = value; }
        }

        public bool DisableImapStartTls
        {
            get { return this.disableImapStartTls; }
            set { this.disableImapStartTls = value; }
        }

        public string CertFileName
        {
            get { return this.certFileName; }
            set { this.certFileName = value; }
        }

        public string CertFilePassword
        {
            get { return this.certFilePassword; }
            set { this.certFilePassword = value; }
        }

        public string CertSerialNumber
        {
            get { return this.certSerialNumber; }
            set { this.certSerialNumber = value; }
        }

        public bool UseStartTlsForDelivery
        {
            get { return this.useStartTlsForDelivery; }
            set { this.useStartTlsForDelivery = value; }
        }

        public bool OptimizedDelivery
        {
            get { return this.optimizedDelivery; }
            set { this.optimizedDelivery = value; }
        }

        public bool AllowPinging
        {
            get { return this.allowPinging; }
            set { this.allowPinging = value; }
        }

        public bool DeliveryIsSuspended
        {
            get { return this.deliveryIsSuspended; }
            set { this.deliveryIsSuspended = value; }
        }

        public bool EnableSecureSmtp
        {
            get { return this.enableSecureSmtp; }
            set { this.enableSecureSmtp = value; }
        }

        public int SecureSmtpPort
        {
            get { return this.secureSmtpPort; }
            set { this.secureSmtpPort = value; }
        }

        public bool EnableSecurePop3
        {
            get { return this.enableSecurePop3; }
            set { this.enableSecurePop3 = value; }
        }

        public int SecurePop3Port
        {
            get { return this.securePop3Port; }
            set { this.securePop3Port = value; }
        }

        public bool EnableSecureImap
        {
            get { return this.enableSecureImap; }
            set { this.enableSecureImap = value; }
        }

        public int SecureImapPort
        {
            get { return this.secureImapPort; }
            set { this.secureImapPort = value; }
        }

        public int ImapIdleTimeout
        {
            get { return this.imapIdleTimeout; }
            set { this.imapIdleTimeout = value; }
        }

        public bool InTls1
        {
            get { return this.inTls1; }
            set { this.inTls1 = value; }
        }

        public bool InTls11
        {
            get { return this.inTls11; }
            set { this.inTls11 = value; }
        }

        public bool InTls12
        {
            get { return this.inTls12; }
            set { this.inTls12 = value; }
        }

        public bool OutTls1
        {
            get { return this.outTls1; }
            set { this.outTls1 = value; }
        }

        public bool OutTls11
        {
            get { return this.outTls11; }
            set { this.outTls11 = value; }
        }

        public bool OutTls12
        {
            get { return this.outTls12; }
            set { this.outTls12 = value; }
        }

        public bool ImapLoginDisabled
        {
            get { return this.imapLoginDisabled; }
            set { this.imapLoginDisabled = value; }
        }

        public bool SmtpNoRelayOnPrimary
        {
            get { return this.smtpNoRelay; }
            set { this.smtpNoRelay = value; }
        }

        public bool OnlySecureSmtp
        {
            get { return this.onlySecureSmtp; }
            set { this.onlySecureSmtp = value; }
        }

        public bool OnlySecurePop3
        {
            get { return this.onlySecurePop3; }
            set { this.onlySecurePop3 = value; }
        }

        public bool UseMXService
        {
            get { return this.useMXService; }
            set { this.useMXService = value; }
        }

        public bool UseSoundex
        {
            get { return this.useSoundex; }
            set { this.useSoundex = value; }
        }

        public string GeolocationAPIKey
        {
            get { return this.geolocationAPIKey; }
            set { this.geolocationAPIKey = value; }
        }

        public bool GeolocationSecure
        {
            get { return this.geolocationSecure; }
            set { this.geolocationSecure = value; }
        }

        /// <summary>
        /// Rotates the servers in the dns servers collection
        /// </summary>
        /// <param name="fileName">The name of the file containing the options</param>
        public void RotateDns(string fileName)
        {
            // A single server or an empty list has nothing to rotate, so the method returns
            // without saving the file.
            if (!dnsServers.Contains(",")) return;
            
            // Entries are not trimmed, so their spacing travels with them. Example: "a, b, c"
            // splits into "a", " b", " c" and is rejoined as " b, c,a". CurrentDnsServer then
            // trims the new first entry to "b".
            string[] savedServers = dnsServers.Split(',');
            int length = savedServers.Length;
            // Holds the first entry, which is placed last after the shift.
            string lastServer = savedServers[0];
            

            // Shifts every entry one place toward the front. There are at least two entries here
            // because the list contains a comma.
            for (int i = 0; i < length - 1; i++)
            {
                savedServers[i] = savedServers[i + 1];    
            }

            savedServers[length - 1] = lastServer;
            this.dnsServers = string.Join(",", savedServers);

            // Update rewrites the whole file from every current field, not only DnsServers. Any
            // other setting changed in memory but not yet saved is written out as well. If the
            // write fails, the exception propagates after dnsServers has already been rotated in
            // memory.
            this.Update(fileName);
        }

        /// <summary>
        /// Fills data with an xml file representing ServerOptions
        /// </summary>
        /// <param name="fileName">The file file containing the options in xml format</param>
        public void FillData(string fileName)
        {
            // A missing file is not an error. All fields keep their current values, which on a new
            // object are the initializers above.
            if (File.Exists(fileName))
            {
                XmlDocument optionsDoc=new XmlDocument();
                // Malformed XML throws here, before any field has changed. A bad value further
                // down throws from GetBoolean, GetInteger or GetChar instead. In that case the
                // fields read before it keep their new values and the rest stay as they were.
                optionsDoc.Load(fileName);

                // The XPath is evaluated from the document, so this matches only a root element
                // named exactly "ServerOptions", case included. Any other root leaves every field
                // at its current value and raises no error.
                XmlNode optionsNode = optionsDoc.SelectSingleNode("ServerOptions");
                if (optionsNode != null)
                {
                    string temp="";
                    
                    // Each setting is looked up by element name, so element order in the file does
                    // not matter. Names must match those written in Update exactly, including
                    // case.
                    this.GetBoolean("DisableSmtp", ref this.disableSmtp, optionsNode);
                    this.GetBoolean("LogSmtp", ref this.logSmtp, optionsNode);
                    this.GetInteger("SmtpPort", ref this.smtpPort, optionsNode);

                    this.GetBoolean("DisableSecondarySmtp", ref this.disableSecondarySmtp, optionsNode);
                    this.GetBoolean("LogSecondarySmtp", ref this.logSecondarySmtp, optionsNode);
                    this.GetInteger("SecondarySmtpPort", ref this.secondarySmtpPort, optionsNode);
                    
                    this.GetBoolean("DisablePop", ref this.disablePop, optionsNode);
                    this.GetBoolean("LogPop", ref this.logPop, optionsNode);
                    this.GetInteger("PopPort", ref this.popPort, optionsNode);

                    this.GetBoolean("DisableImap", ref this.disableImap, optionsNode);
                    this.GetBoolean("LogImap", ref this.logImap, optionsNode);
                    this.GetInteger("ImapPort", ref this.imapPort, optionsNode);
                    this.GetBoolean("ImapSearchList", ref this.imapSearchList, optionsNode);

                    this.GetBoolean("DisableDelivery", ref this.disableDelivery, optionsNode);
                    this.GetBoolean("LogDelivery", ref this.logDelivery, optionsNode);
                    this.GetBoolean("AllowRemoteDelivery", ref this.allowRemoteDelivery, optionsNode);
                    this.GetInteger("DeliveryAttempts", ref this.deliveryAttempts, optionsNode);
                    this.GetInteger("BounceDeliveryAttempts", ref this.bounceDeliveryAttempts, optionsNode);
                    this.GetInteger("DeliveryInterval", ref this.deliveryInterval, optionsNode);
                    this.GetInteger("DeliveryIntervalIncrement", ref this.deliveryIntervalIncrement, optionsNode);
                    this.GetInteger("DeliveryWarningsAfter", ref this.deliveryWarningsAfter, optionsNode);
                    this.GetInteger("MaxDeliveryThreads", ref this.maxDeliveryThreads, optionsNode);
                    
                    // GetString trims only the ends of the whole list. Spaces after inner commas
                    // stay and are removed by the Trim in CurrentDnsServer.
                    this.GetString("DnsServers", ref this.dnsServers, optionsNode);
                    this.GetString("LocalHost", ref this.localHost, optionsNode);
                    this.GetString("BouncesFrom", ref this.bouncesFrom, optionsNode);
                    this.GetString("SmtpGreeting", ref this.smtpGreeting, optionsNode);
                    this.GetInteger("SmtpLoginTimeout", ref this.smtpLoginTimeout, optionsNode);
                    this.GetInteger("SmtpPopTimeout", ref this.smtpPopTimeout, optionsNode);
                    this.GetInteger("DnsTimeout", ref this.dnsTimeout, optionsNode);
                    this.GetBoolean("LogToFile", ref this.logToFile, optionsNode);

                    this.GetString("LogDateTimeFormat", ref this.logDateTimeFormat, optionsNode);

                    this.GetBoolean("LogOnScreen", ref this.logOnScreen, optionsNode);
                    this.GetBoolean("EnableSmtpAuthentication", ref this.enableSmtpAuthentication, optionsNode);
                    this.GetBoolean("AuthUsePop3Credentials", ref this.authUsePop3Credentials, optionsNode);
                    this.GetString("AuthUserName", ref this.authUserName, optionsNode);
                    
                    temp = "";
                    // The value is read into temp so that an absent or empty element keeps the
                    // current password instead of sending an empty string to Decrypt. The stored
                    // text is what EncDec.Encrypt produces in Update, so the two calls have to
                    // change together.
                    this.GetString("AuthPassword", ref temp, optionsNode);
                    if (temp != "")
                        this.authPassword = Galranex.Internet.EncDec.Decrypt(temp);
                    
                    this.GetBoolean("EnableSpf", ref this.enableSpf, optionsNode);
                    this.GetInteger("SpfOption", ref this.spfOption, optionsNode);
                    this.GetBoolean("SpfFail", ref this.spfFail, optionsNode);
                    this.GetBoolean("SpfSoftFail", ref this.spfSoftFail, optionsNode);
                    this.GetBoolean("SpfInconclusive", ref this.spfInconclusive, optionsNode);
                    this.GetBoolean("SpfDoNotReject", ref this.spfDoNotReject, optionsNode);
                    this.GetBoolean("RequireReversePtr", ref this.requireReversePtr, optionsNode);
                    this.GetBoolean("RequireReversePtrMatching", ref this.requireReversePtrMatching, optionsNode);
                    this.GetBoolean("XEnvelope", ref this.xEnvelope, optionsNode);
                    this.GetBoolean("XAuthenticatedUser", ref this.xAuthenticatedUser, optionsNode);
                    this.GetBoolean("HidePasswords", ref this.hidePasswords, optionsNode);
                    // The element names "IPHome" and "OutgoingIP" differ in case from the property
                    // names. XPath matching is case-sensitive, so they must stay exactly as Update
                    // writes them.
                    this.GetString("IPHome", ref this.ipHome, optionsNode);
                    this.GetString("OutgoingIP", ref this.outgoingIp, optionsNode);
                    this.GetBoolean("IncludeFromCountryHeader", ref this.includeFromCountryHeader, optionsNode);
                    this.GetString("CountryList", ref this.countryList, optionsNode);
                    this.GetInteger("ExcludeCountries", ref this.excludeCountries, optionsNode);
                    this.GetInteger("MaxAllowedMessageSize", ref this.maxAllowedMessageSize, optionsNode);
                    // The element is "DefaultCharset" with a lower-case s, matching Update rather
                    // than the property name.
                    this.GetString("DefaultCharset", ref this.defaultCharSet, optionsNode);
                    this.GetBoolean("SimpleReceive", ref this.simpleReceive, optionsNode);
                    this.GetBoolean("DisableRemoting", ref this.disableRemoting, optionsNode);
                    this.GetBoolean("LogRemoting", ref this.logRemoting, optionsNode);
                    this.GetInteger("RemotingPort", ref this.remotingPort, optionsNode);
                    // An empty element replaces the "RemoteAccess" default with an empty string,
                    // because GetString assigns whenever the element exists.
                    this.GetString("RemotingUrl", ref this.remotingUrl, optionsNode);
                    // temp still holds the AuthPassword ciphertext at this point. Without this
                    // reset, a file with no RemotingPassword element would decrypt the SMTP auth
                    // password into remotingPassword.
                    temp = "";
                    this.GetString("RemotingPassword", ref temp, optionsNode);
                    // Same rule as for AuthPassword: only non-empty text is decrypted, and an
                    // empty or absent element keeps the current password.
                    if (temp != "")
                        this.remotingPassword = Galranex.Internet.EncDec.Decrypt(temp);
                    
                    this.GetInteger("BounceOriginalSize", ref this.bounceOriginalSize, optionsNode);
                    this.GetInteger("SmtpLimit", ref this.smtpLimit, optionsNode);
                    this.GetInteger("SecSmtpLimit", ref this.secSmtpLimit, optionsNode);
                    this.GetInteger("ImapLimit", ref this.imapLimit, optionsNode);
                    this.GetInteger("PopLimit", ref this.popLimit, optionsNode);
                    this.GetInteger("PwdMinLength", ref this.pwdMinLength, optionsNode);
                    this.GetString("PwdRequiredChars", ref this.pwdRequiredChars, optionsNode);
                    
                    this.GetInteger("DeliveryQueuePeriod", ref this.deliveryQueuePeriod, optionsNode);
                    this.GetBoolean("HashPasswords", ref this.hashPasswords, optionsNode);
                    this.GetInteger("MaxRcptTo", ref this.maxRcptTo, optionsNode);
                    this.GetInteger("WebTokenExpiry", ref this.webTokenExpiry, optionsNode);
                    this.GetInteger("NumberOfLogLines", ref this.numberOfLogLines, optionsNode);
                    this.GetBoolean("HourlyLogs", ref this.hourlyLogs, optionsNode);
                    this.GetString("BroadcastAccount", ref this.broadcastAccount, optionsNode);
                    this.GetBoolean("ClamAVEnabled", ref this.clamAVEnabled, optionsNode);
                    this.GetInteger("ClamAVLimit", ref this.clamAVLimit, optionsNode);
                    this.GetString("ClamAVPath", ref this.clamAVPath, optionsNode);
                    this.GetBoolean("CheckDomainNames", ref this.checkDomainNames, optionsNode);
                    this.GetInteger("ConnMonFreq", ref this.connMonFreq, optionsNode);
                    this.GetBoolean("UseSize", ref this.useSize, optionsNode);
                    this.GetBoolean("UseDsn", ref this.useDsn, optionsNode);
                    this.GetBoolean("UseAuth", ref this.useAuth, optionsNode);
                    this.GetBoolean("UseChunking", ref this.useChunking, optionsNode);
                    this.GetBoolean("UseVrfy", ref this.useVrfy, optionsNode);
                    this.GetBoolean("UseEtrn", ref this.useEtrn, optionsNode);
                    this.GetBoolean("UsePipelining", ref this.usePipelining, optionsNode);
                    this.GetInteger("MaxOutboxMessages", ref this.maxOutboxMessages, optionsNode);
                    this.GetString("SharedFolderPrefix", ref this.sharedFolderPrefix, optionsNode);
                    // An empty element resets the separator to '.', not to its previous value. A
                    // longer value keeps only its first character.
                    this.GetChar("ImapSeparator", ref this.imapSeparator, optionsNode);
                    this.GetBoolean("BufferedImap", ref this.bufferedImap, optionsNode);
                }
            }
        }

        /// <summary>
        /// Gets a nodes specified inner value as boolean
        /// </summary>
        /// <param name="localName">The local name of the element</param>
        /// <param name="boo">The variable that receives the value</param>
        /// <param name="node">The node</param>
        private void GetBoolean(string localName, ref bool boo, XmlNode node)
        {
            var childNode = node.SelectSingleNode(localName);
            // Convert.ToBoolean accepts "True" or "False" in any case, with surrounding
            // whitespace, which covers what Update writes. "1", "0", "yes" or an empty element
            // throw FormatException. An absent element leaves the variable unchanged.
            if (childNode != null) boo = Convert.ToBoolean(childNode.InnerText);
        }
        /// <summary>
        /// Gets a nodes specified inner value as integer
        /// </summary>
        /// <param name="localName">The local name of the element</param>
        /// <param name="i">The variable that receives the value</param>
        /// <param name="node">The node</param>
        private void GetInteger(string localName, ref int i, XmlNode node)
        {
            var childNode = node.SelectSingleNode(localName);
            // Convert.ToInt32 parses with the current culture. It throws FormatException on empty
            // or non-numeric text and OverflowException outside the Int32 range. An absent element
            // leaves the variable unchanged.
            if (childNode != null) i = Convert.ToInt32(childNode.InnerText);
        }
        /// <summary>
        /// Gets a nodes specified inner value as string
        /// </summary>
        /// <param name="localName">The local name of the element</param>
        /// <param name="str">The variable that receives the value</param>
        /// <param name="node">The node</param>
        private void GetString(string localName, ref string str, XmlNode node)
        {
           var childNode = node.SelectSingleNode(localName);
           // Leading and trailing whitespace is dropped, so a greeting or date format that starts
           // or ends with spaces does not survive a save and reload. An empty element sets the
           // string to "", overriding non-empty defaults such as "Shared".
           if (childNode != null) str = childNode.InnerText.Trim();
        }
        /// <summary>
        /// Gets a nodes specified inner value as character
        /// </summary>
        /// <param name="localName">The local name of the element</param>
        /// <param name="ch">The variable that receives the value</param>
        /// <param name="node">The node</param>
        private void GetChar(string localName, ref char ch, XmlNode node)
        {
            var childNode = node.SelectSingleNode(localName);
            if (childNode != null)
            {
                string xx=childNode.InnerText;
                // The text is not trimmed, so a value starting with a space gives a space
                // separator. Example: "/" gives '/', and "./" gives '.'.
                if (xx.Length > 0) ch = xx[0];
                else ch = '.';
            }
        }

        /// <summary>
        /// Update saves settings to the specified file
        /// </summary>
        /// <param name="fileName"></param>
        public void Update(string fileName)
        {
            XmlWriterSettings xmlOptions = new XmlWriterSettings();
            // Indentation affects only layout. FillData looks elements up by name and ignores
            // whitespace between them.
            xmlOptions.Indent = true;
            xmlOptions.IndentChars = "    ";
            
            // XmlWriter.Create truncates an existing file before writing, so afterwards the file
            // holds only what this method writes. Disposal at the end of the using block closes
            // the root element and flushes to disk.
            using (XmlWriter xmlWr = XmlWriter.Create(fileName, xmlOptions))
            {
                // FillData accepts only this root name. Renaming it here makes the saved file load
                // as all defaults.
                xmlWr.WriteStartElement("ServerOptions");
                
                // bool.ToString writes "True" or "False", which GetBoolean reads back through
                // Convert.ToBoolean.
                xmlWr.WriteElementString("DisableSmtp",this.disableSmtp.ToString());
                xmlWr.WriteElementString("LogSmtp",this.logSmtp.ToString());
                xmlWr.WriteElementString("SmtpPort",this.smtpPort.ToString());
                xmlWr.WriteElementString("DisableSecondarySmtp",this.disableSecondarySmtp.ToString());
                xmlWr.WriteElementString("LogSecondarySmtp",this.logSecondarySmtp.ToString());
                xmlWr.WriteElementString("SecondarySmtpPort",this.secondarySmtpPort.ToString());
                
                xmlWr.WriteElementString("DisablePop",this.disablePop.ToString());
                xmlWr.WriteElementString("LogPop",this.logPop.ToString());
                xmlWr.WriteElementString("PopPort",this.popPort.ToString());

                xmlWr.WriteElementString("DisableImap",this.disableImap.ToString());
                xmlWr.WriteElementString("LogImap",this.logImap.ToString());
                xmlWr.WriteElementString("ImapPort",this.imapPort.ToString());
                xmlWr.WriteElementString("ImapSearchList",this.imapSearchList.ToString());

                xmlWr.WriteElementString("DisableDelivery",this.disableDelivery.ToString());
                xmlWr.WriteElementString("LogDelivery",this.logDelivery.ToString());
                xmlWr.WriteElementString("AllowRemoteDelivery",this.allowRemoteDelivery.ToString());
                xmlWr.WriteElementString("DeliveryAttempts", this.deliveryAttempts.ToString());
                xmlWr.WriteElementString("BounceDeliveryAttempts", this.bounceDeliveryAttempts.ToString());
                xmlWr.WriteElementString("DeliveryInterval", this.deliveryInterval.ToString());
                xmlWr.WriteElementString("DeliveryIntervalIncrement", this.deliveryIntervalIncrement.ToString());
                xmlWr.WriteElementString("DeliveryWarningsAfter", this.deliveryWarningsAfter.ToString());
                xmlWr.WriteElementString("MaxDeliveryThreads", this.maxDeliveryThreads.ToString());

                // Saved in its current order, so after RotateDns the next FillData starts from the
                // rotated first server.
                xmlWr.WriteElementString("DnsServers", this.dnsServers);
                xmlWr.WriteElementString("LocalHost", this.localHost);
                xmlWr.WriteElementString("BouncesFrom", this.bouncesFrom);
                xmlWr.WriteElementString("SmtpGreeting", this.smtpGreeting);
                xmlWr.WriteElementString("SmtpLoginTimeout", this.smtpLoginTimeout.ToString());
                xmlWr.WriteElementString("SmtpPopTimeout", this.smtpPopTimeout.ToString());
                xmlWr.WriteElementString("DnsTimeout", this.dnsTimeout.ToString());
                xmlWr.WriteElementString("LogToFile", this.logToFile.ToString());
                xmlWr.WriteElementString("LogDateTimeFormat", this.logDateTimeFormat);
                xmlWr.WriteElementString("LogOnScreen", this.logOnScreen.ToString());
                xmlWr.WriteElementString("EnableSmtpAuthentication", this.enableSmtpAuthentication.ToString());
                xmlWr.WriteElementString("AuthUsePop3Credentials", this.authUsePop3Credentials.ToString());
                xmlWr.WriteElementString("AuthUserName", this.authUserName);
                // Always written through EncDec.Encrypt, even when the password is empty, while
                // FillData decrypts only non-empty text. The AuthPassword property returns the
                // same field as authPassword.
                xmlWr.WriteElementString("AuthPassword", Galranex.Internet.EncDec.Encrypt(this.AuthPassword)); 
                xmlWr.WriteElementString("EnableSpf", this.enableSpf.ToString());
                xmlWr.WriteElementString("SpfOption", this.spfOption.ToString());
                xmlWr.WriteElementString("SpfFail", this.spfFail.ToString());
                xmlWr.WriteElementString("SpfSoftFail", this.spfSoftFail.ToString());
                xmlWr.WriteElementString("SpfInconclusive", this.spfInconclusive.ToString());
                xmlWr.WriteElementString("SpfDoNotReject", this.spfDoNotReject.ToString());
                xmlWr.WriteElementString("RequireReversePtr", this.requireReversePtr.ToString());
                xmlWr.WriteElementString("RequireReversePtrMatching", this.requireReversePtrMatching.ToString());
                xmlWr.WriteElementString("XEnvelope", this.xEnvelope.ToString());
                xmlWr.WriteElementString("XAuthenticatedUser", this.xAuthenticatedUser.ToString());
                xmlWr.WriteElementString("HidePasswords", this.hidePasswords.ToString());
                xmlWr.WriteElementString("IPHome", this.ipHome.ToString());
                xmlWr.WriteElementString("OutgoingIP", this.outgoingIp.ToString());
                xmlWr.WriteElementString("IncludeFromCountryHeader", this.includeFromCountryHeader.ToString());
                // The raw value is written with its spaces. Only the CountryList getter strips
                // them.
                xmlWr.WriteElementString("CountryList", this.countryList);
                xmlWr.WriteElementString("ExcludeCountries", this.excludeCountries.ToString());
                xmlWr.WriteElementString("MaxAllowedMessageSize", this.maxAllowedMessageSize.ToString());
                xmlWr.WriteElementString("DefaultCharset", this.defaultCharSet);
                xmlWr.WriteElementString("SimpleReceive", this.simpleReceive.ToString());
                xmlWr.WriteElementString("DisableRemoting", this.disableRemoting.ToString());
                xmlWr.WriteElementString("LogRemoting", this.logRemoting.ToString());
                xmlWr.WriteElementString("RemotingPort", this.remotingPort.ToString());
                xmlWr.WriteElementString("RemotingUrl", this.remotingUrl);
                // Paired with the Decrypt call in FillData. Changing one without the other makes
                // the saved password unreadable on the next load.
                xmlWr.WriteElementString("RemotingPassword", Galranex.Internet.EncDec.Encrypt(this.remotingPassword));
                xmlWr.WriteElementString("BounceOriginalSize", this.bounceOriginalSize.ToString());
                xmlWr.WriteElementString("SmtpLimit", this.smtpLimit.ToString());
                xmlWr.WriteElementString("SecSmtpLimit", this.secSmtpLimit.ToString());
                xmlWr.WriteElementString("ImapLimit", this.imapLimit.ToString());
                xmlWr.WriteElementString("PopLimit", this.popLimit.ToString());
                xmlWr.WriteElementString("PwdMinLength", this.pwdMinLength.ToString());
                xmlWr.WriteElementString("PwdRequiredChars", this.pwdRequiredChars);
                xmlWr.WriteElementString("DeliveryQueuePeriod", this.deliveryQueuePeriod.ToString());
                xmlWr.WriteElementString("HashPasswords", this.hashPasswords.ToString());
                xmlWr.WriteElementString("MaxRcptTo", this.maxRcptTo.ToString());
                xmlWr.WriteElementString("WebTokenExpiry", this.webTokenExpiry.ToString());
                xmlWr.WriteElementString("NumberOfLogLines", this.numberOfLogLines.ToString());
                xmlWr.WriteElementString("HourlyLogs", this.hourlyLogs.ToString());
                xmlWr.WriteElementString("BroadcastAccount", this.broadcastAccount);
                xmlWr.WriteElementString("ClamAVEnabled", this.clamAVEnabled.ToString());
                xmlWr.WriteElementString("ClamAVLimit", this.clamAVLimit.ToString());
                xmlWr.WriteElementString("ClamAVPath", this.clamAVPath);
                xmlWr.WriteElementString("CheckDomainNames", this.checkDomainNames.ToString());
                xmlWr.WriteElementString("ConnMonFreq", this.connMonFreq.ToString());
                xmlWr.WriteElementString("UseSize", this.useSize.ToString());
                xmlWr.WriteElementString("UseDsn", this.useDsn.ToString());
                xmlWr.WriteElementString("UseAuth", this.useAuth.ToString());
                xmlWr.WriteElementString("UseChunking", this.useChunking.ToString());
                xmlWr.WriteElementString("UseVrfy", this.useVrfy.ToString());
                xmlWr.WriteElementString("UseEtrn", this.useEtrn.ToString());
                xmlWr.WriteElementString("UsePipelining", this.usePipelining.ToString());
                xmlWr.WriteElementString("MaxOutboxMessages", this.maxOutboxMessages.ToString());
                xmlWr.WriteElementString("SharedFolderPrefix", this.sharedFolderPrefix.ToString());
                // Written as a single character, which GetChar reads back as the first character
                // of the element.
                xmlWr.WriteElementString("ImapSeparator", this.imapSeparator.ToString());
                xmlWr.WriteElementString("BufferedImap", this.bufferedImap.ToString());
                xmlWr.WriteEndElement();
            }
        }
    }
}
