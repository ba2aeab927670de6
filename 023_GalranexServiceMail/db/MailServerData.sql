-- GalraNex Mail Server: base schema of the SQLite template database MailServerData.s3db.
-- The build turns this file into bin/.../_dbtmp/MailServerData.s3db (sqlite3 < MailServerData.sql);
-- the installer copies the template to <AppData>/MailServerData.db and DbUtils.CatchUpSQLite brings it up to date.
-- One 'Default' row for each settings table; values are the code's defaults (SqlServerOptions, XmlServerOptions, CatchUp).

CREATE TABLE ServerSettings (
  RecNo INTEGER PRIMARY KEY AUTOINCREMENT,
  ProfileName nchar(32),
  LogSmtp bit DEFAULT 1,
  EnableSecureSmtp bit DEFAULT 0,
  EnableSecureImap bit DEFAULT 0,
  EnableSecurePop3 bit DEFAULT 0,
  EnableSecureWeb bit DEFAULT 0,
  SmtpPort int DEFAULT 25,
  LogSecondarySmtp bit DEFAULT 1,
  SecondarySmtpPort int DEFAULT 587,
  LogPop bit DEFAULT 0,
  PopPort int DEFAULT 110,
  LogImap bit DEFAULT 0,
  ImapPort int DEFAULT 143,
  LogDelivery bit DEFAULT 1,
  AllowRemoteDelivery bit DEFAULT 0,
  DeliveryAttempts int DEFAULT 10,
  BounceDeliveryAttempts int DEFAULT 2,
  DeliveryInterval int DEFAULT 10,
  DeliveryIntervalIncrement int DEFAULT 2,
  DeliveryWarningsAfter int DEFAULT 5,
  MaxDeliveryThreads int DEFAULT 3,
  DnsServer nchar(255) DEFAULT '',
  LocalHost nchar(255) DEFAULT '',
  BouncesFrom nchar(255) DEFAULT '',
  SmtpGreeting char(2048) DEFAULT '',
  SmtpLoginTimeout int DEFAULT 30,
  SmtpPopTimeout int DEFAULT 30,
  DnsTimeout int DEFAULT 10,
  LogToFile bit DEFAULT 1,
  LogDateTimeFormat char(128) DEFAULT 'dd-MM-yy HH:mm:ss',
  LogOnScreen bit DEFAULT 1,
  CleanUpDatabases bit DEFAULT 1,
  KeepOutboxItems bit DEFAULT 0,
  FastReceive bit DEFAULT 0,
  EnableSmtpAuthentication bit DEFAULT 1,
  AuthUsePop3Credentials bit DEFAULT 1,
  AuthUserName nchar(255) DEFAULT '',
  AuthPassword nchar(255) DEFAULT '',
  EnablePopBeforeSmtp bit DEFAULT 0,
  PBSValidityInterval int DEFAULT 10,
  EnableAllowedOnlyAddresses bit DEFAULT 0,
  EnableTrustedAddresses bit DEFAULT 0,
  EnableBannedAddresses bit DEFAULT 0,
  EnableSpf bit DEFAULT 0,
  SpfOption int DEFAULT 0,
  SpfFail bit DEFAULT 1,
  SpfSoftFail bit DEFAULT 0,
  SpfInconclusive bit DEFAULT 0,
  SpfDoNotReject bit DEFAULT 0,
  RequireReversePtr bit DEFAULT 0,
  RequireReversePtrMatching bit DEFAULT 0,
  EnableLockout bit DEFAULT 0,
  LockoutErrorsCount int DEFAULT 10,
  LockoutGracePeriod int DEFAULT 1,
  LockoutPeriod int DEFAULT 30,
  XEnvelope bit DEFAULT 1,
  XAuthenticatedUser bit DEFAULT 1,
  HidePasswords bit DEFAULT 1,
  OutgoingIp char(64) DEFAULT '',
  BindIp char(64) DEFAULT 'Any Available',
  CacheDnsData bit DEFAULT 0,
  IncludeFromCountryHeader bit DEFAULT 0,
  CountryList text DEFAULT '',
  ExcludeCountries int DEFAULT 0,
  MaxAllowedMessageSize int DEFAULT 10,
  StrictSmtp bit DEFAULT 1,
  DefaultCharSet nchar(32) DEFAULT 'iso-8859-1',
  ImapSearchList bit DEFAULT 1,
  CheckDomainKeys bit DEFAULT 0,
  EnableParanoid bit DEFAULT 0,
  UseParanoidAccounts bit DEFAULT 0,
  EnableUserStatistics bit DEFAULT 0,
  SimpleReceive bit DEFAULT 1,
  DisableRemoting bit DEFAULT 1,
  LogRemoting bit DEFAULT 0,
  RemotingPort int DEFAULT 6060,
  RemotingUrl char(32) DEFAULT 'RemoteAccess',
  RemotingPassword nchar(32) DEFAULT '',
  BounceOriginalSize int DEFAULT 1,
  SmtpLimit int DEFAULT 0,
  SecSmtpLimit int DEFAULT 0,
  ImapLimit int DEFAULT 0,
  PopLimit int DEFAULT 0,
  PwdMinLength int DEFAULT 0,
  PwdRequiredChars nchar(32) DEFAULT '',
  DeliveryQueuePeriod int DEFAULT 3,
  HashPasswords bit DEFAULT 1,
  MaxRcptTo int DEFAULT 0,
  WebTokenExpiry int DEFAULT 30,
  NumberOfLogLines int DEFAULT 0,
  HourlyLogs bit DEFAULT 0,
  CheckRouting bit DEFAULT 0,
  BroadcastAccount char(128) DEFAULT '',
  ClamAVEnabled bit DEFAULT 0,
  ClamAVLimit int DEFAULT 15,
  ClamAVPath nchar(255) DEFAULT '',
  CheckDomainNames bit DEFAULT 1,
  ConnMonFreq int DEFAULT 30,
  UseSize bit DEFAULT 1,
  UseDsn bit DEFAULT 1,
  UseAuth bit DEFAULT 1,
  UseChunking bit DEFAULT 0,
  UseVrfy bit DEFAULT 0,
  UseEtrn bit DEFAULT 1,
  UsePipelining bit DEFAULT 0,
  MaxOutboxMessages int DEFAULT 0,
  SharedFolderPrefix nchar(16) DEFAULT 'Shared',
  ImapSeparator char(1) DEFAULT '.',
  PtrExceptions char(1024) DEFAULT '',
  BufferedImap bit DEFAULT 0,
  TrustedSendersEnabled bit DEFAULT 0,
  TrustedSenders char(1024) DEFAULT '',
  BounceOnlyToLocalUsers bit DEFAULT 0,
  CheckReceivedHeaders bit DEFAULT 0,
  SmtpReceiveMethod int DEFAULT 0,
  DisableSmtpStartTls bit DEFAULT 1,
  DisableSecSmtpStartTls bit DEFAULT 1,
  DisablePopStartTls bit DEFAULT 1,
  DisableImapStartTls bit DEFAULT 1,
  CertFileName nchar(255) DEFAULT '',
  CertFilePassword nchar(255) DEFAULT '',
  CertSerialNumber nchar(255) DEFAULT '',
  UseStartTlsForDelivery bit DEFAULT 0,
  OptimizedDelivery bit DEFAULT 0,
  AllowPinging bit DEFAULT 1,
  DeliveryIsSuspended bit DEFAULT 0,
  SecureSmtpPort int DEFAULT 465,
  SecurePop3Port int DEFAULT 995,
  SecureImapPort int DEFAULT 993,
  ImapIdleTimeout int DEFAULT 30,
  InTls1 bit DEFAULT 1,
  InTls11 bit DEFAULT 1,
  InTls12 bit DEFAULT 1,
  InTls13 bit DEFAULT 1,
  OutTls1 bit DEFAULT 1,
  OutTls11 bit DEFAULT 1,
  OutTls12 bit DEFAULT 1,
  OutTls13 bit DEFAULT 1,
  ImapLoginDisabled bit DEFAULT 0,
  SmtpNoRelayOnPrimary bit DEFAULT 0,
  OnlySecureSmtp bit DEFAULT 0,
  OnlySecurePop3 bit DEFAULT 0,
  UseMXService bit DEFAULT 1,
  UseSoundex bit DEFAULT 0,
  GeolocationAPIKey nchar(128) DEFAULT '',
  GeolocationSecure bit DEFAULT 0,
  ShowFailedPasswords bit DEFAULT 0,
  SecureWebPort int DEFAULT 443,
  UseSeparateLogs bit DEFAULT 1,
  WebPort int DEFAULT 80,
  LogWeb bit DEFAULT 0,
  WebSessionLength int DEFAULT 30,
  NoStartTls text DEFAULT '',
  UdpLink int DEFAULT 15500,
  EnableAPOP bit DEFAULT 0,
  EnableSmtpCramMD5 bit DEFAULT 0,
  EnableImapCramMD5 bit DEFAULT 0,
  NoEventLog bit DEFAULT 0,
  IncludeXFromIPHeader bit DEFAULT 1,
  MinimalReceivedHeader bit DEFAULT 0,
  SecureOnlySmtp bit DEFAULT 0,
  SecureOnlyDelivery bit DEFAULT 0,
  IpHome char(64) DEFAULT 'All Available',
  DisableWeb bit DEFAULT 1,
  UseArchiver bit DEFAULT 0,
  DisableSecureSmtp bit DEFAULT 1,
  LogSecureSmtp bit DEFAULT 0,
  DisableSecurePop bit DEFAULT 1,
  LogSecurePop bit DEFAULT 0,
  SecurePopPort int DEFAULT 995,
  DisableSecureImap bit DEFAULT 1,
  LogSecureImap bit DEFAULT 0,
  EnableMD5 bit DEFAULT 0,
  DisableSmtp bit DEFAULT 0,
  DisableSecondarySmtp bit DEFAULT 1,
  DisablePop bit DEFAULT 0,
  DisableImap bit DEFAULT 0,
  DisableDelivery bit DEFAULT 0
);
INSERT INTO ServerSettings (ProfileName) VALUES ('Default');

CREATE TABLE ServiceOptions (RecNo INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ProfileName NCHAR(32), EnableSmtp BIT, EnableSecondarySmtp BIT, EnableImap BIT, EnablePop BIT, EnableWeb BIT, EnableDelivery BIT,
  GeoIpSmtp bit, GeoIpSecSmtp bit, GeoIpImap bit, GeoIpPop3 bit, GeoIpWeb bit);
INSERT INTO ServiceOptions (ProfileName,EnableSmtp,EnableSecondarySmtp,EnableImap,EnablePop,EnableWeb,EnableDelivery,GeoIpSmtp,GeoIpSecSmtp,GeoIpImap,GeoIpPop3,GeoIpWeb)
  VALUES ('Default',1,0,1,1,0,1,1,1,1,1,1);

CREATE TABLE DomainGroups (
  RecNo INTEGER PRIMARY KEY AUTOINCREMENT,
  DomainGroup nchar(128), CatchAllAccount char(32), BroadcastAccount char(128),
  Quota int, MaxUsers int, MaxDistribLists int,
  LocalHost char(128), BindIp char(64), BouncesFrom char(128), SmtpGreeting char(2048), EnableParanoid bit,
  GlobalTextFilters int, GlobalAttachmentFilters int, ClamAntivirus int, SPF int, Greylisting int,
  ReversePtr int, Dnsbl int, AddressVerification int, GeoIp int,
  CertSerialNumber nchar(255), CertData text
);
INSERT INTO DomainGroups (DomainGroup,CatchAllAccount,BroadcastAccount,Quota,MaxUsers,MaxDistribLists,LocalHost,BindIp,BouncesFrom,SmtpGreeting,EnableParanoid,
  GlobalTextFilters,GlobalAttachmentFilters,ClamAntivirus,SPF,Greylisting,ReversePtr,Dnsbl,AddressVerification,GeoIp,CertSerialNumber,CertData)
  VALUES ('_Default','','',0,32767,32767,'','','','',0,0,0,0,0,0,0,0,0,0,'','');

CREATE TABLE Domains (
  RecNo INTEGER PRIMARY KEY AUTOINCREMENT,
  DomainName nchar(128), DomainGroup nchar(128),
  UseDomainKeys bit, PrivateKey char(2048), Canonicalization char(16), Selector char(128), RsaSha nchar(24)
);

CREATE TABLE DKIM (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, DomainName CHAR(128), PrivateKey CHAR(2048), Enabled BIT, Canonicalization CHAR(16), Selector CHAR(128), RsaSha CHAR(32));

CREATE TABLE Mailbags (
  RecNo INTEGER PRIMARY KEY AUTOINCREMENT,
  DomainName nchar(128), Aliases text, ValidRecipients text,
  RelayServer char(128), RelayPort int, Suspended bit,
  NumberOfAttempts int, IntervalBetweenAttempts int, DeliveryIntervalIncrement int,
  CheckMainExchanger bit, Active bit DEFAULT 1, MainServer char(128),
  GlobalTextFilters int, GlobalAttachmentFilters int, ClamAntivirus int, SPF int, Greylisting int,
  ReversePtr int, Dnsbl int, AddressVerification int, GeoIp int,
  UseDomainKeys bit, PrivateKey char(2048), Canonicalization char(16), Selector char(128), RsaSha nchar(24)
);

CREATE TABLE DefaultMailbag (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), RelayPort int, Suspended bit,
  NumberOfAttempts int, IntervalBetweenAttempts int, DeliveryIntervalIncrement int);
INSERT INTO DefaultMailbag (ProfileName,RelayPort,Suspended,NumberOfAttempts,IntervalBetweenAttempts,DeliveryIntervalIncrement)
  VALUES ('Default',25,0,50,60,2);

CREATE TABLE Users (
  RecNo INTEGER PRIMARY KEY AUTOINCREMENT,
  UserName nchar(128), RealName nchar(255), DomainGroup nchar(128), AliasOf nchar(128),
  Password nchar(255), Disabled bit, MailboxSize int, Usage bigint DEFAULT -1, LastUsageCalculation datetime,
  ForwardAddress text, KeepCopies bit, RemoveAttachments bit, SameAsLogin bit, ReturnAddress nchar(255),
  SentItemsFolder nchar(64), DeletedItemsFolder VARCHAR(32), ArchiveFolder VARCHAR(32), InboxFolderName nchar(64),
  SpamFolder nchar(32), DummyAccount bit,
  NoPop3 bit, NoWeb bit, NoImap bit, NoSmtp bit, NoRss bit,
  LastLoginDateTime datetime, LastLoginProtocol nchar(16), LastLoginIPAddress nchar(64),
  AutoresponderEnabled bit, AutoresponderSubject nchar(128), AutoresponderBody ntext, AutoresponderEncoding int,
  AutoresponderCharset char(32), AutoResponderHours int,
  AutoWhiteListing bit, AutoWhiteListWaitTime int, WhiteList text,
  ProviderUserKey char(36), LastActivityDate datetime, LastPasswordChangedDate datetime, CreationDate datetime,
  AlternateEmail char(128), PageSize int, DefaultContentType int, DefaultCharset char(64), DefaultEncoding int,
  UseIFrame bit, UseTrashFolder bit, DisplayMsgCount bit,
  TextFiltersDisabled bit, TextFilters ntext, TextFiltersCaseSensitive bit, TextFiltersScanBodies bit,
  AttFiltersDisabled bit, AttFilters text, UseJunkFolder bit, JunkFolderName nchar(255),
  ServerAdmin bit, GroupAdmin bit, MaxRcptTo int, ActualRcptTo int, RcptToDate datetime,
  GlobalTextFilters int, GlobalAttachmentFilters int, ClamAntivirus int, SPF int, Greylisting int,
  ReversePtr int, Dnsbl int, AddressVerification int, GeoIp int,
  NoGlobalFiltering bit, NoGreylisting bit, ForwardMailFrom bit, MD5Secret nchar(64),
  SARejectAction int, SARejectedAction int, CalendarId VARCHAR(40), NoReply bit,
  LoginToken nchar(40), LoginExpires datetime, LoginName nchar(120)
);

CREATE TABLE DefaultUser (
  RecNo INTEGER PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32),
  MailboxSize int, NoPop3 bit, NoWeb bit, NoImap bit, NoRss bit, NoSmtp bit, SameAsLogin bit,
  AutoresponderEnabled bit, AutoresponderSubject nchar(128), AutoresponderBody ntext, AutoresponderEncoding int,
  AutoresponderCharset char(32), AutoResponderHours int,
  PageSize int, DefaultCharset char(32), DefaultEncoding int, DefaultContentType int,
  UseIFrame bit, UseTrashFolder bit, DisplayMsgCount bit, MaxRcptTo int, NoGreylisting bit,
  InboxFolderName nchar(64), SpamFolder nchar(32), SentItemsFolder VARCHAR(32), DeletedItemsFolder VARCHAR(32), ArchiveFolder VARCHAR(32)
);
INSERT INTO DefaultUser (ProfileName,MailboxSize,NoPop3,NoWeb,NoImap,NoRss,NoSmtp,SameAsLogin,
  AutoresponderEnabled,AutoresponderSubject,AutoresponderBody,AutoresponderEncoding,AutoresponderCharset,AutoResponderHours,
  PageSize,DefaultCharset,DefaultEncoding,DefaultContentType,UseIFrame,UseTrashFolder,DisplayMsgCount,MaxRcptTo,NoGreylisting,
  InboxFolderName,SpamFolder,SentItemsFolder,DeletedItemsFolder,ArchiveFolder)
  VALUES ('Default',0,0,0,0,1,0,0,
  0,'Automated Response','Your message has arrived.  We will reply as soon as we can.',0,'us-ascii',24,
  25,'us-ascii',0,0,0,1,0,0,0,
  'INBOX','Spam','Sent Items','Deleted Items','Archives');

CREATE TABLE Contacts (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, UserNo int, Name nchar(256), Shortcut nchar(32), Email char(256));

CREATE TABLE DistribLists (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, ListName char(64), DomainGroup nchar(128), TrustedOnly bit, MembersOnly bit, Members ntext);

CREATE TABLE MailboxInfo (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, MailboxID nchar(255), UidlValidity int, UidNext int);
CREATE INDEX IX_MailboxInfo_MailboxID ON MailboxInfo (MailboxID);

CREATE TABLE MailboxData (
  RecNo INTEGER PRIMARY KEY AUTOINCREMENT,
  MailboxID nchar(255), Uid int, Uidl nchar(128), Received datetime, Size int,
  Seen bit, Answered bit, Flagged bit, Deleted bit, Draft bit, Recent bit,
  Headers text, Subject nchar(256), FromAddr nchar(64), SXSubject nchar(64), SXFromAddr nchar(64), Data blob
);
CREATE INDEX IX_UIDL ON MailboxData (Uidl);
CREATE INDEX IX_MailboxData_MailboxID ON MailboxData (MailboxID);

CREATE TABLE DeliveryQueue (
  RecNo INTEGER PRIMARY KEY AUTOINCREMENT,
  Created datetime, NextAttemptTime datetime, ProcessingStarted datetime,
  FromAddress char(255), ReturnPath char(255), ToAddresses text, Subject nchar(255), Priority int,
  FileName nchar(255), Processed bit, IsBounce bit, Domain nchar(128), Attempts int,
  IpAddress char(64), AuthUser nchar(128), MailbagDomain nchar(128), Suspended bit, History text,
  IsSpam bit, BoundIPAddress char(64), Ret char(30), EnvId char(100)
);

CREATE TABLE SmartServer (RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), Host char(128), Port int,
  UserName char(255), Password char(255), AlwaysSmartServer bit, HoverSmartServer bit, SmartServerDomains text);
INSERT INTO SmartServer (ProfileName,Host,Port,UserName,Password,AlwaysSmartServer,HoverSmartServer,SmartServerDomains) VALUES ('Default','',25,'','',0,0,'');

CREATE TABLE RelayService (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), ServiceUrl char(255), AKey char(64),
  AlwaysRelayService bit, HoverRelayService bit, RelayServiceDomains text);
INSERT INTO RelayService (ProfileName,ServiceUrl,AKey,AlwaysRelayService,HoverRelayService,RelayServiceDomains)
  VALUES ('Default','http://services.relayhost.example/RelayService/Service.asmx','TEST',0,0,'');

CREATE TABLE TextFilters (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), Disabled bit, CaseSensitive bit,
  ScanMessageBodies bit, IncomingOnly bit, NoBlankSubjects bit, Data text);
INSERT INTO TextFilters (ProfileName,Disabled,CaseSensitive,ScanMessageBodies,IncomingOnly,NoBlankSubjects,Data) VALUES ('Default',1,0,0,1,0,'');

CREATE TABLE AttFilters (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), Disabled bit, Action int,
  AttRemovedText nchar(512), IncomingOnly bit, Data text);
INSERT INTO AttFilters (ProfileName,Disabled,Action,AttRemovedText,IncomingOnly,Data)
  VALUES ('Default',1,0,'Attachment {0} has been removed by GalraNex Mail Server',0,'');

CREATE TABLE SpamAssassin (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), Enabled bit, Server char(255), Port int,
  RejectSpamAction int, DeliverProcessed bit, MaxSize int);
INSERT INTO SpamAssassin (ProfileName,Enabled,Server,Port,RejectSpamAction,DeliverProcessed,MaxSize) VALUES ('Default',0,'127.0.0.1',783,2,1,1000);

CREATE TABLE GreylistingSettings (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), Enabled bit,
  InitialDelay int, WaitPeriod int, Lifetime int, Exceptions text, VariableIP bit);
INSERT INTO GreylistingSettings (ProfileName,Enabled,InitialDelay,WaitPeriod,Lifetime,Exceptions,VariableIP) VALUES ('Default',0,10,240,36,'',0);

CREATE TABLE Greylisting (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, Triplet char(512), InitialAttempt datetime, Expires datetime, Passed int, Failed int);

CREATE TABLE Archiver (RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), WriteToFiles bit, UseLocalAccount bit,
  LocalAccount nchar(128), UseRemoteServer bit, ServerAddress nchar(128), ServerPort int, SecurityType int,
  UserName nchar(128), Password nchar(128), MailFrom nchar(128), RcptTo nchar(128));
INSERT INTO Archiver (ProfileName,WriteToFiles,UseLocalAccount,LocalAccount,UseRemoteServer,ServerAddress,ServerPort,SecurityType,UserName,Password,MailFrom,RcptTo)
  VALUES ('Default',0,0,'',0,'',25,0,'','','','');

CREATE TABLE DMARCSettings (RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), UseDMARC bit, LogDMARC bit,
  SendDMARCAggregateReports bit, SendDMARCFailureReports bit, SendDMARCReportsTo nchar(255));
INSERT INTO DMARCSettings (ProfileName,UseDMARC,LogDMARC,SendDMARCAggregateReports,SendDMARCFailureReports,SendDMARCReportsTo) VALUES ('Default',0,0,0,0,'');

CREATE TABLE AbuseIPDBSettings (Enabled BOOLEAN, APIKey VARCHAR(128), ReportLockout BOOLEAN, LastBLDownloaded DATETIME, ConfidenceMinimum INTEGER,
  BLLocked BOOLEAN, UseBlacklist bit, DownloadInterval int, SuspendedUntil DATETIME);
INSERT INTO AbuseIPDBSettings (Enabled,APIKey,ReportLockout,LastBLDownloaded,ConfidenceMinimum,BLLocked,UseBlacklist,DownloadInterval,SuspendedUntil)
  VALUES (0,'',0,'0001-01-01 00:00:00',90,0,1,8,'0001-01-01 00:00:00');
CREATE TABLE AbuseBlacklist (RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, IPAddress CHAR(64), AbuseConfidenceScore INTEGER, LastReportedAt DATETIME);
CREATE INDEX IDX_IPAddress ON AbuseBlacklist (IPAddress);
CREATE TABLE AbuseCheckResultsCache (IPAddress CHAR(64) PRIMARY KEY, AbuseConfidenceScore INTEGER, TotalReports INTEGER, NumDistinctUsers INTEGER,
  LastReportedAt DATETIME, CachedAt DATETIME);

CREATE TABLE Greetings (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, Protocol VARCHAR(8), GreetingText VARCHAR(512));
INSERT INTO Greetings (Protocol,GreetingText) VALUES ('SMTP','<host> GalraNex Mail Server SMTP Module <version> at <utc>');
INSERT INTO Greetings (Protocol,GreetingText) VALUES ('IMAP','GalraNex Mail Server IMAP Module <version> at <utc>');
INSERT INTO Greetings (Protocol,GreetingText) VALUES ('POP3','GalraNex Mail Server POP3 Module <version> at <utc>');
INSERT INTO Greetings (Protocol,GreetingText) VALUES ('WEB','GalraNex Mail Server <version>');

CREATE TABLE WebAdmins (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, Login VARCHAR(32), Password VARCHAR(48), CanAdminister INTEGER);

CREATE TABLE IPBinding (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, Protocol NCHAR(10), IPAddress NCHAR(64));
INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('SMTP','0');
INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('SECSMTP','0');
INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('POP','0');
INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('IMAP','0');
INSERT INTO IPBinding (Protocol,IPAddress) VALUES ('WEB','0');

CREATE TABLE Certificates (RecNo INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, IsClient bit, SerialNumber nchar(255), CertData VARCHAR);

CREATE TABLE LoginTokens (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, Token NCHAR(40), LoginName NCHAR(128), Expires DATETIME, UserRecno INTEGER);
CREATE INDEX IX_TOKEN ON LoginTokens (Token);

CREATE TABLE RemotingTokens (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, Address char(255), Token char(48), Expires datetime);

CREATE TABLE GeoIpCache (RecNo INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, IPAddress nchar(20), CC nchar(5), Expires DATETIME);
CREATE UNIQUE INDEX IX_IPAddress ON GeoIpCache (IPAddress);

CREATE TABLE DnsCache (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, DomainName char(128), RecordType int, RecordValue char(4096), Expires datetime);

CREATE TABLE AutoresponderCache (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, UserRecNo int, Email char(128), Expires datetime);

CREATE TABLE AddressValidationCache (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, Address char(255), Result int, Expires datetime);
CREATE TABLE AddressValidationSettings (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, ProfileName nchar(32), Enable bit, ValidateWithServer bit,
  BlankIsOk bit, CacheResults bit, CacheExpiry float, OnErrorValid bit);
INSERT INTO AddressValidationSettings (ProfileName,Enable,ValidateWithServer,BlankIsOk,CacheResults,CacheExpiry,OnErrorValid) VALUES ('Default',0,0,1,1,7,1);

CREATE TABLE PopBeforeSmtp (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, IPAddress char(64), DateValidated datetime);

CREATE TABLE Dnsbl (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, LookupDomain char(128), Answer char(64), UseTxtRecords bit, Enabled bit);

CREATE TABLE IpFilters (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, IPAddress char(255), FilterType char(16));

CREATE TABLE LockedOut (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, IPAddress char(64), Expires datetime);

CREATE TABLE AutoLockout (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, IPAddress char(64), ErrorTime datetime, Reason char(255));

CREATE TABLE Stats (
  RecNo INTEGER PRIMARY KEY AUTOINCREMENT, Day datetime, StartDateTime datetime,
  TotalSmtp int, TotalSecSmtp int, TotalPop3 int, TotalImap int, TotalIn int, TotalOut int, TotalLocalDelivery int, TotalBounced int,
  ConnectionErrors int, SyntaxErrors int, InvalidRecipients int, AuthErrors int, PopBeforeSmtp int, TrustedHosts int,
  TextFilters int, AttFilters int, Spf int, Greylisted int, GreylistedAndReturned int, ReversePtr int, Dnsbl int,
  AddressVerification int, AutoLockout int, GeoIp int, AntiVirus int, BannedHosts int, OtherErrors int, SpamAssassin int,
  WebSessions int, AbuseIPDB int, AbuseSubmissions int
);

CREATE TABLE UserStats (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, UserRecNo int, Day datetime NOT NULL, TotalIn int, TotalOut int, TotalInBytes int, TotalOutBytes int);

CREATE TABLE SMS_Router (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, SMSDevice nchar(64), Counter int, DateTimeSent datetime, OriginalSubject nchar(255));
CREATE TABLE SMS_Tracker (RecNo INTEGER PRIMARY KEY AUTOINCREMENT, SMSDevice nchar(64), Counter int);
