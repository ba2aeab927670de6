/*
 * Declares a record keyed by RecNo, with no methods. RelayPort through DeliveryIntervalIncrement
 * match IDefaultMailbagRecord, and the int properties from GlobalTextFilters to GeoIp match, by
 * name and type, the same block in IUserRecord.
 */
namespace Galranex.MailServer.Interfaces
{
    public interface IMailbagRecord
    {
        int RecNo { get; set; }
        string DomainName { get; set; }
        string Aliases { get; set; }
        string ValidRecipients { get; set; }
        string RelayServer { get; set; }
        int RelayPort { get; set; }
        bool Suspended { get; set; }
        int NumberOfAttempts { get; set; }
        int IntervalBetweenAttempts { get; set; }
        int DeliveryIntervalIncrement { get; set; }
        string MainServer { get; set; }
        int GlobalTextFilters { get; set; }
        int GlobalAttachmentFilters { get; set; }
        int ClamAntivirus { get; set; }
        int Spf { get; set; }
        int Greylisting { get; set; }
        int ReversePtr { get; set; }
        int Dnsbl { get; set; }
        int AddressVerification { get; set; }
        int GeoIp { get; set; }
    }
}
