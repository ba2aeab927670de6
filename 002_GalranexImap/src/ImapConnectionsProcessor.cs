/*
 * Builds the per-connection IMAP handler: each GetProtocolProcessor call makes a new
 * ImapProcessor. It passes on the settings and options kept by the base class, the owning server
 * and the secure flag given at construction.
 */
using Galranex.AbstractServices;
using Galranex.MailServer.Interfaces;

namespace Galranex.Imap
{
    public class ImapConnectionsProcessor : AbstractConnectionsProcessor
    {
        #region Fields
        readonly bool isSecure;
        #endregion

        #region Constructor
        public ImapConnectionsProcessor(IServerSettings serverSettings, IServerOptions serverOptions, AbstractServer server, bool isSecure)
            : base(serverSettings, serverOptions)
        {
            // Server is set after the base constructor has run, so every later
            // GetProtocolProcessor call hands the same server object to its ImapProcessor.
            this.Server = server;
            this.isSecure = isSecure;
        }
        #endregion

        #region Methods
        public override IProtocolProcessor GetProtocolProcessor()
        {
            return new ImapProcessor(serverSettings, serverOptions, this.Server, isSecure);
        }
        #endregion
    }
}
