/*
 * Declares boolean switches, an int Timeout, a Log flag and Save. WebhookOptions implements it and
 * persists every public instance property by reflection, so a member added here needs a matching
 * public read-write property there.
 */
namespace Galranex.MailServer.Interfaces
{
    public interface IWebhookOptions
    {
        bool ServerStart { get; set; }
        bool ServerStop { get; set; }
        bool SmtpConnect { get; set; }
        bool SmtpDisconnect { get; set; }
        bool SmtpLogin { get; set; }
        bool SmtpLogout { get; set; }
        bool SmtpRelay { get; set; }
        bool IncludeBody { get; set; }
        bool ImapConnect { get; set; }
        bool ImapDisconnect { get; set; }
        bool ImapLogin { get; set; }
        bool ImapLogout { get; set; }
        bool Pop3Connect { get; set; }
        bool Pop3Disconnect { get; set; }
        bool Pop3Login { get; set; }
        bool Pop3Logout { get; set; }
        int Timeout { get; set; }
        bool Log { get; set; }
        void Save();
    }
}
