/*
 * Turns one raw MIME message into a digest entry: FillFromEmail parses the text, takes the sender
 * and subject, and condenses the HTML part into trend lines stored in Trends, using the plain-text
 * part when there is no HTML part. The public properties let XmlSerializer write and read the
 * record inside a DigestRecordList.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Galranex.Internet;
using Galranex.Trends;
using System.Text;

namespace Galranex.Digesting
{
	[Serializable()]
	public class DigestRecord
	{	
		private DateTime arrivalDateTime;
		private string fromName;
		private string fromEmail;
		private string subject;
		private string trends;

		public DateTime ArrivalDateTime
		{
			get { return arrivalDateTime;}
			set { arrivalDateTime = value; }
		}
		public string FromName
		{
			get { return fromName;}
			set { fromName = value; }
		}
		public string FromEmail
		{
			get { return fromEmail;}
			set { fromEmail = value; }
		}
		public string Subject
		{
			get { return subject;}
			set { subject = value; }
		}
		public string Trends
		{
			get { return trends;}
			set { trends = value; }
		}
		public void FillFromEmail(string msgBody)
		{
			// Stamps the time this method runs, not any date header carried by the message.
			arrivalDateTime = DateTime.Now;

			MimeMessage msg = new MimeMessage();
			msg.Read(new StringReader(msgBody));
			subject = msg.Subject;
			fromName = msg.From.Name;
			fromEmail = msg.From.Email;

			trends = "";
			string processStr = "";

			MimeItem item = msg.Content.GetSubPart("text/html");

			if (item == null)
				item = msg.Content.GetSubPart("text/plain");

			// With neither an HTML nor a plain-text part, Trends stays empty.
			if (item != null)
			{
				processStr = Galranex.Trends.Utils.StripDownHtml(item.UTF8Text);
				processStr = Galranex.Trends.Utils.RemoveTags(processStr);
				processStr = Galranex.Trends.Utils.RemoveExtraWhiteSpaces(processStr);

				TrendList trendList = Galranex.Trends.Utils.ConsolidateTrends(processStr, 7, null);

				StringBuilder tstr = new StringBuilder();
				// Each trend becomes its own line, so Trends ends with a line break.
				foreach (TrendRecord tr in trendList)
					tstr.AppendLine(tr.Data);

				this.trends = tstr.ToString();
			}
		}
	}
}
