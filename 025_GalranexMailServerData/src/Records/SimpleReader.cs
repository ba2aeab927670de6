using System.IO;
using System.Text;

namespace Galranex.MailServer.Data.Records
{
	// Reads a message or list file byte for byte (ISO-8859-1), the way message data is kept in MailboxData
	public class SimpleReader : StreamReader
	{
		public SimpleReader(string fileName) : base(fileName, Encoding.GetEncoding("iso-8859-1"), false)
		{
		}
	}
}
