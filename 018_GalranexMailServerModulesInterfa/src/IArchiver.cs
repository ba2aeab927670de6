/*
 * Declares one method that takes a peer, sender, recipient list and message body.
 */
using System.Collections.Generic;
using System.Text;

namespace Galranex.MailServer.ModulesInterfaces
{
	public interface IArchiver
	{
		void ArchiveMessage(string peer, string mailFrom, List<string> rcptTo, StringBuilder msgData);
	}
}
