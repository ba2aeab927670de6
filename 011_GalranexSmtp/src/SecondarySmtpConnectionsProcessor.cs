/*
 * Builds SMTP protocol processors for the secondary SMTP server. The constructor keeps the
 * settings, greetings, server, IMAP server and IP list, and each GetProtocolProcessor call hands
 * them all to a new SmtpProcessor.
 */
using Galranex.Imap;
using Galranex.MailServer.Data;
using Galranex.MailServer.SettingsInterfaces;
using Galranex.MailServer.Interfaces;
using Galranex.AbstractServices;

namespace Galranex.Smtp
{
	internal class SecondarySmtpConnectionsProcessor : AbstractConnectionsProcessor
	{
		private IServerSettings serverSettings;
		private IServerOptions serverOptions;
		private ICustomGreetings customGreetings;
		private ImapServer imapServer;
		private IpListFile ipListFile;

		public override IProtocolProcessor GetProtocolProcessor()
		{
			// Each call creates a fresh SmtpProcessor with true as its fourth argument and the
			// Server property that the constructor assigned.
			return new SmtpProcessor(serverSettings, serverOptions, customGreetings, true, Server, imapServer, ipListFile);
		}

		public SecondarySmtpConnectionsProcessor(
			IServerSettings serverSettings, IServerOptions serverOptions, ICustomGreetings customGreetings, AbstractServer server, ImapServer imapServer, IpListFile ipListFile)
		{
			this.serverSettings = serverSettings;
			this.serverOptions = serverOptions;
			this.customGreetings = customGreetings;
			Server = server;
			this.imapServer = imapServer;
			this.ipListFile = ipListFile;
		}
	}
}
