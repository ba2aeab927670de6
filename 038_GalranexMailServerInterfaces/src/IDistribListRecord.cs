/*
 * Declares a record keyed by RecNo whose members are held in one string rather than a collection,
 * with no methods.
 */
namespace Galranex.MailServer.Interfaces
{
    public interface IDistribListRecord
    {
        int RecNo { get; set; }
        string ListName { get; set; }
        string DomainGroup { get; set; }
        bool TrustedOnly { get; set; }
        bool MembersOnly { get; set; }
        string Members { get; set; }
    }
}
