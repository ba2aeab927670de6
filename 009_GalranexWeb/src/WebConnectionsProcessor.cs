/*
 * Gives each connection a new WebProcessor. It passes along the settings, options, owning server,
 * both IMAP servers and the secure flag received at construction.
 */
using System.Net.Security;
using System.Net.Sockets;
using Galranex.AbstractServices;
using Galranex.Imap;
using Galranex.MailServer.Interfaces;

namespace Galranex.Web
{
    public class WebConnectionsProcessor : AbstractConnectionsProcessor
    {
        private readonly Sessions Sessions;
        private readonly bool isSecure;
        private readonly ImapServer imapServer;
        private readonly ImapServer secureImapServer;

        public override IProtocolProcessor GetProtocolProcessor()
        {
            return new WebProcessor(serverSettings, serverOptions, Server, imapServer, secureImapServer, isSecure);
        }

        public WebConnectionsProcessor(
            IServerSettings serverSettings,
            IServerOptions serverOptions,
            AbstractServer server,
            ImapServer imapServer,
            ImapServer secureImapServer,
            bool isSecure)
            : base(serverSettings, serverOptions)
        {
            Server = server;
            // The server passed in must be a WebServer; any other type makes the cast yield null
            // and this line throw.
            Sessions = (Server as WebServer).Sessions;
            this.isSecure = isSecure;
            this.imapServer = imapServer;
            this.secureImapServer = secureImapServer;
        }
    }
}
