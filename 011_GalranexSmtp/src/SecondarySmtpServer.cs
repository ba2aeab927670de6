/*
 * Defines the secondary SMTP listener, which creates a SecondarySmtpConnectionsProcessor wired to
 * itself and to the shared settings, IMAP server and IP list.
 */
using Galranex.AbstractServices;
using Galranex.Imap;
using Galranex.MailServer.Data;
using Galranex.MailServer.SettingsInterfaces;
using Galranex.MailServer.Interfaces;

namespace Galranex.Smtp
{
    public class SecondarySmtpServer : AbstractServer
    {
        private ImapServer imapServer;
        private IpListFile ipListFile;

        public override IConnectionsProcessor GetConnectionsProcessor()
        {
            return new SecondarySmtpConnectionsProcessor(serverSettings, serverOptions, customGreetings, this, imapServer, ipListFile);
        }

        public SecondarySmtpServer(IServerSettings serverSettings, IServerOptions serverOptions, ICustomGreetings customGreetings, ImapServer imapServer, IpListFile ipListFile)
            : base("secsmtp", 587, serverSettings, serverOptions, customGreetings)
        {
            this.imapServer = imapServer;
            // Replaces the 587 passed to the base constructor with the configured secondary port,
            // so 587 stays in effect only if the options return it.
            Port = serverOptions.SecondarySmtpPort;
            this.ipListFile = ipListFile;
        }
    }
}
