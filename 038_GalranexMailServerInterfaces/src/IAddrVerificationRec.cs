/*
 * Declares a record of read-write switches plus one double, CacheExpiry; it has no load or save
 * methods.
 */
namespace Galranex.MailServer.Interfaces
{
    public interface IAddrVerificationRec
    {
        bool Enable { get; set; }
        bool BlankIsOk { get; set; }
        bool ValidateWithServer { get; set; }
        bool OnErrorValid { get; set; }
        bool CacheResults { get; set; }
        double CacheExpiry { get; set; }
    }
}
