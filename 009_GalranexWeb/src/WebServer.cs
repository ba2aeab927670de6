/*
 * Web listener that owns the shared session store and resource strings. It creates a
 * WebConnectionsProcessor per listener and hands over itself so processors can reach Sessions.
 * Both Start overloads wipe the stored session directory before starting, and Stop clears
 * in-memory sessions after the base shutdown.
 */
using System.Net;
using Galranex.AbstractServices;
using Galranex.Imap;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;

namespace Galranex.Web
{
    public class WebServer : AbstractServer
    {
        public Sessions Sessions { get; set; }
        private readonly bool isSecure;
        private readonly ImapServer imapServer;
        private readonly ImapServer secureImapServer;

        public ResourceStrings ResourceStrings { get; set; }

        public override IConnectionsProcessor GetConnectionsProcessor()
        {
            return new WebConnectionsProcessor(serverSettings, serverOptions, this, imapServer, secureImapServer, isSecure);
        }

        public WebServer(
            IServerSettings serverSettings,
            IServerOptions serverOptions,
            ImapServer imapServer,
            ImapServer secureImapServer,
            bool isSecure)
            : base("web", 80, serverSettings, serverOptions)
        {
            // The configured web port replaces the base constructor's port 80. Secure instances
            // take the protocol name sweb.
            Port = serverOptions.WebPort;
            this.isSecure = isSecure;
            this.imapServer = imapServer;
            this.secureImapServer = secureImapServer;

            if (isSecure)
            {
                ProtocolName = "sweb";
            }

            // Session lifetime comes from WebSessionLength in the server options.
            Sessions = new Sessions(serverSettings, serverOptions.WebSessionLength);

            // WebPath is joined by plain concatenation, so it must end with a path separator.
            ResourceStrings = ResourceStrings.Load(serverSettings.WebPath + "resourcestrings.xml");
        }

        public override void Stop()
        {
            base.Stop();

            Sessions.Clear();
        }

        public override void Start(IPAddress ipAddress)
        {
            IOUtils.WipeDirectory(serverSettings.WebPath + "auth/sessions/");

            base.Start(ipAddress);
        }

        public override void Start(IPAddress[] ipAddresses)
        {
            IOUtils.WipeDirectory(serverSettings.WebPath + "auth/sessions/");

            base.Start(ipAddresses);
        }
    }
}
