/*
 * Holds two counters, one for emails and one for records, passed together as a single value.
 */
using System.Windows.Forms;
using Galranex.MailServer.Utils;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	internal struct FixerWorkerResults
	{
		public int emails;
		public int records;
	}
}
