/*
 * Sets up an IMAP listener in plain or secure mode from the options. It also supplies an
 * ImapConnectionsProcessor that is bound to this server and carries the same secure flag.
 */
using Galranex.AbstractServices;
using Galranex.MailServer.Interfaces;

namespace Galranex.Imap
{
    public class ImapServer : AbstractServer
    {
        #region Fields
        readonly bool isSecure;
        #endregion

        #region Constructor
        public ImapServer(IServerSettings serverSettings, IServerOptions serverOptions, bool isSecure) : base("imap", 143, serverSettings, serverOptions)
        {
            this.Port = serverOptions.ImapPort;
            this.isSecure = isSecure;
            // Secure mode replaces the port read from ImapPort with SecureImapPort, and the
            // protocol name "imap" given to the base with "simap".
            if (isSecure)
            {
                this.Port = serverOptions.SecureImapPort;
                this.ProtocolName = "simap";
            }
        }
        #endregion

        #region Methods
        public override IConnectionsProcessor GetConnectionsProcessor()
        {
            return new ImapConnectionsProcessor(serverSettings, serverOptions, this, isSecure);
        }
        #endregion
    }
}
