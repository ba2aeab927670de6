using System;

namespace MailServerUi
{
	// About box of the PA edition ("Sydatro Alliance - Internal Messaging Group Server", pa.txt in ProgramPath)
	public class PAAboutBox : AboutBox
	{
		public PAAboutBox(string license, DateTime started) : base(license, started)
		{
			productLabel.Text = "Sydatro Alliance - Internal Messaging Group Server";
		}
	}
}
