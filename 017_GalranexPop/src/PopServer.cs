/*
 * Defines the POP3 server. It registers with the name "pop3" and default port 110, then takes its
 * actual port from the options and renames itself "spop" when secure. Each GetConnectionsProcessor
 * call hands the server itself, both IMAP servers and the secure flag to a new
 * PopConnectionsProcessor.
 */
using Galranex.AbstractServices;
using Galranex.Imap;
using Galranex.MailServer.Interfaces;

namespace Galranex.Pop
{
    public class PopServer : AbstractServer
    {
        #region Fields
        readonly ImapServer imapServer;
        readonly ImapServer secureImapServer;
        readonly bool isSecure;
        #endregion

        #region Constructor
        public PopServer(IServerSettings serverSettings, IServerOptions serverOptions, ImapServer imapServer, ImapServer secureImapServer, bool isSecure) : base("pop3", 110, serverSettings, serverOptions)
        {
            this.imapServer = imapServer;
            this.secureImapServer = secureImapServer;
            // This overwrites the 110 passed to the base constructor, so the configured PopPort is
            // used in both the plain and the secure case.
            this.Port = serverOptions.PopPort;
            this.isSecure = isSecure;
            if (isSecure)
            {
                this.ProtocolName = "spop";
            }
        }
        #endregion

        #region Methods
        public override IConnectionsProcessor GetConnectionsProcessor()
        {
            return new PopConnectionsProcessor(serverSettings, serverOptions, this, imapServer, secureImapServer, isSecure);
        }
        #endregion
    }
}
