/*
 * Declares a large read-write user record keyed by RecNo, like IMailbagRecord and
 * IDistribListRecord, plus AssignDefaults in a blocking and a Task-returning form, each taking a
 * connString argument. Every property of IDefaultUserRecord has a same-typed property here.
 */
using System;
using System.Threading.Tasks;

namespace Galranex.MailServer.Interfaces
{
    public interface IUserRecord
    {
        int RecNo { get; set; }
        string UserName { get; set; }
        string RealName { get; set; }
        string DomainGroup { get; set; }
        string AliasOf { get; set; }
        string Password { get; set; }
        /// <summary>
        /// ConfirmPassword is a separate property with no tie to Password in this contract, so any
        /// check that the two agree belongs to the code that sets them.
        /// </summary>
        string ConfirmPassword { get; set; }
        bool Disabled { get; set; }
        int MailboxSize { get; set; }
        /// <summary>
        /// MailboxUsage is a long while MailboxSize is an int, so arithmetic between them widens
        /// MailboxSize to long.
        /// </summary>
        long MailboxUsage { get; set; }
        string ForwardAddress { get; set; }
        bool KeepCopies { get; set; }
        bool RemoveAttachments { get; set; }
        bool SameAsLogin { get; set; }
        string ReturnAddress { get; set; }
        string SentItemsFolder { get; set; }
        string DeletedItemsFolder { get; set; }
        string ArchiveFolder { get; set; }
        bool DummyAccount { get; set; }
        bool NoPop3 { get; set; }
        bool NoWeb { get; set; }
        bool NoImap { get; set; }
        bool NoSmtp { get; set; }
        bool NoRss { get; set; }
        DateTime LastLoginDateTime { get; set; }
        string LastLoginProtocol { get; set; }
        string LastLoginIPAddress { get; set; }
        bool AutoresponderEnabled { get; set; }
        string AutoresponderSubject { get; set; }
        int AutoresponderEncoding { get; set; }
        string AutoresponderCharset { get; set; }
        /// <summary>
        /// Capital R here, whereas IDefaultUserRecord spells it AutoresponderHours.
        /// </summary>
        int AutoResponderHours { get; set; }
        string AutoresponderBody { get; set; }
        bool AutoWhiteListing { get; set; }
        int AutoWhiteListWaitTime { get; set; }
        string WhiteList { get; set; }
        string ProviderUserKey { get; set; }
        DateTime LastActivityDate { get; set; }
        DateTime LastPasswordChangedDate { get; set; }
        DateTime CreationDate { get; set; }
        string AlternateEmail { get; set; }
        int PageSize { get; set; }
        int DefaultContentType { get; set; }
        string DefaultCharset { get; set; }
        int DefaultEncoding { get; set; }
        bool UseIFrame { get; set; }
        bool UseTrashFolder { get; set; }
        bool DisplayMsgCount { get; set; }
        /// <summary>
        /// These four properties mirror, by type, the Disabled, Data, CaseSensitive and
        /// ScanMessageBodies members of ITextFilters.
        /// </summary>
        bool TextFiltersDisabled { get; set; }
        string TextFilters { get; set; }
        bool TextFiltersCaseSensitive { get; set; }
        bool TextFiltersScanBodies { get; set; }
        bool AttFiltersDisabled { get; set; }
        bool UseJunkFolder { get; set; }
        string JunkFolderName { get; set; }
        bool ServerAdmin { get; set; }
        bool GroupAdmin { get; set; }
        string InboxFolderName { get; set; }
        int MaxRcptTo { get; set; }
        int ActualRcptTo { get; set; }
        DateTime RcptToDate { get; set; }
        /// <summary>
        /// Same names and types as the GlobalTextFilters-to-GeoIp block of IMailbagRecord.
        /// </summary>
        int GlobalTextFilters { get; set; }
        int GlobalAttachmentFilters { get; set; }
        int ClamAntivirus { get; set; }
        int Spf { get; set; }
        int Greylisting { get; set; }
        int ReversePtr { get; set; }
        int Dnsbl { get; set; }
        int AddressVerification { get; set; }
        int GeoIp { get; set; }
        bool ForwardMailFrom { get; set; }
        string MD5Secret { get; set; }
        string AttFilters { get; set; }
        bool NoGreylisting { get; set; }
        bool NoGlobalFiltering { get; set; }
        string SpamFolder { get; set; }
        int SARejectAction { get; set; }
        string CalendarId { get; set; }
        bool NoReply { get; set; }
        /// <summary>
        /// Two forms of one operation, Task-returning for asynchronous callers and void for
        /// blocking ones, both taking the same connString.
        /// </summary>
        Task AssignDefaultsAsync(string connString);
        void AssignDefaults(string connString);
    }
}
