/*
 * Each property has a same-typed counterpart in IUserRecord with the same name, except
 * AutoresponderHours, which is AutoResponderHours there; code matching names case-sensitively
 * would miss that one.
 */
namespace Galranex.MailServer.Interfaces
{
    public interface IDefaultUserRecord
    {
        int MailboxSize { get; set; }
        bool SameAsLogin { get; set; }
        bool NoWeb { get; set; }
        bool NoImap { get; set; }
        bool NoSmtp { get; set; }
        bool AutoresponderEnabled { get; set; }
        string AutoresponderSubject { get; set; }
        string AutoresponderBody { get; set; }
        int AutoresponderEncoding { get; set; }
        string AutoresponderCharset { get; set; }
        int AutoresponderHours { get; set; }
        bool NoGreylisting { get; set; }
        string InboxFolderName { get; set; }
        int MaxRcptTo { get; set; }
        string SpamFolder { get; set; }
    }
}
