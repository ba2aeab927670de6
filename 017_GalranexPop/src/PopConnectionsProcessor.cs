/*
 * Stores a POP server's settings, options, the server itself, two IMAP server instances and a
 * secure flag. Each call to GetProtocolProcessor then passes these same stored values to a new
 * PopProcessor.
 */
using Galranex.AbstractServices;
using Galranex.Imap;
using Galranex.MailServer.Interfaces;

namespace Galranex.Pop
{
    public class PopConnectionsProcessor : AbstractConnectionsProcessor
    {
        #region Champs
        readonly ImapServer imapServer;
        readonly ImapServer secureImapServer;
        readonly bool isSecure;
        #endregion

        #region Constructeurs
        public PopConnectionsProcessor(IServerSettings serverSettings, IServerOptions serverOptions, AbstractServer server, ImapServer imapServer, ImapServer secureImapServer, bool isSecure)
            : base(serverSettings, serverOptions)
        {
            // The base constructor takes only settings and options, so the owning server is
            // assigned here before any processor can be created.
            this.Server = server;
            this.imapServer = imapServer;
            this.secureImapServer = secureImapServer;
            this.isSecure = isSecure;
        }

        #endregion

        #region Méthodes
        public override IProtocolProcessor GetProtocolProcessor()
        {
            // Nothing is cached, so every call returns a separate PopProcessor.
            return new PopProcessor(serverSettings, serverOptions, this.Server, imapServer, secureImapServer, isSecure);
        }
        #endregion
    }
}
