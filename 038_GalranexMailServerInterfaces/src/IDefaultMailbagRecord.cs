/*
 * Every property here also appears in IMailbagRecord with the same name and type.
 */
namespace Galranex.MailServer.Interfaces
{
    public interface IDefaultMailbagRecord
    {
        int RelayPort { get; set; }
        bool Suspended { get; set; }
        int NumberOfAttempts { get; set; }
        int IntervalBetweenAttempts { get; set; }
        int DeliveryIntervalIncrement { get; set; }
    }
}
