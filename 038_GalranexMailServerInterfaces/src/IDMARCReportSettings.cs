/*
 * Declares four read-write string properties and no methods.
 */
namespace Galranex.MailServer.Interfaces
{
    public interface IDMARCReportSettings
    {
        string Uid { get; set; }
        string Domain { get; set; }
        string OrgName { get; set; }
        string Email { get; set; }
    }
}
