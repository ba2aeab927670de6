namespace Galranex.MailServer.Data {}
