/*
 * Builds a plain-text list of DNS records to publish, from the server options and each given
 * domain, and shows it read-only in a monospaced box with a Copy button. On Load,
 * BuildRecommendations writes one section for the server's own host (A, AAAA and PTR) and then one
 * section per domain (MX, SPF, DKIM and DMARC). Quote turns each TXT value into zone-file strings.
 * The DKIM part reads each domain's key record from the database, using the connection string from
 * the server settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	// The DNS records (MX, A/PTR of the local host, SPF, DKIM, DMARC) to publish so that mail of the local domains is delivered and trusted
	public class RecommendationsForm : Form
	{
		private readonly List<string> domains;
		private readonly IServerOptions serverOptions;
		private TextBox recordsTextBox;
		private Button copyButton;
		private Button closeButton;

		public RecommendationsForm(List<string> domains, IServerOptions serverOptions)
		{
			this.domains = domains;
			this.serverOptions = serverOptions;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			recordsTextBox = new TextBox { Location = new Point(12, 12), Size = new Size(616, 380), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 8.5f) };
			copyButton = new Button { Text = "Copy", Location = new Point(472, 402), Size = new Size(75, 23) };
			closeButton = new Button { Text = "Close", Location = new Point(553, 402), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			copyButton.Click += (s, e) => Clipboard.SetText(recordsTextBox.Text);
			Controls.AddRange(new Control[] { recordsTextBox, copyButton, closeButton });
			Text = "DNS Recommendations";
			ClientSize = new Size(640, 437);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			CancelButton = closeButton;
			Load += RecommendationsForm_Load;
		}

		private void RecommendationsForm_Load(object sender, EventArgs e)
		{
			try
			{
				// Any exception while building replaces the whole text with its message.
				recordsTextBox.Text = BuildRecommendations(new XmlServerSettings(true).ConnectionString);
			}
			catch (Exception ex)
			{
				recordsTextBox.Text = ex.Message;
			}
			// Leaves the caret at the start with nothing selected.
			recordsTextBox.Select(0, 0);
		}

		private string BuildRecommendations(string connString)
		{
			string host = (serverOptions.LocalHost ?? "").Trim();
			string ip = (serverOptions.OutgoingIp ?? "").Trim();
			// IPv6 counts only when outgoing IPv6 is enabled; otherwise the empty value fails
			// IpAddressOk, and no AAAA record or ip6 term is written.
			string ip6 = serverOptions.EnableOutIPv6 ? (serverOptions.OutgoingIpV6 ?? "").Trim() : "";
			StringBuilder sb = new StringBuilder();
			string nl = Environment.NewLine;

			sb.Append("Mail server host" + nl + "================" + nl);
			if (!IpUtils.DomainNameValid(host))
			{
				sb.Append("The local host name (Server Options) is not a fully qualified host name: \"" + host + "\"." + nl
					+ "Set it to the Internet name of this server (e.g. mail.example.com); the records below use it." + nl + nl);
				// Only an empty name is replaced by a placeholder; an invalid non-empty name is
				// used as it is in every record below.
				if (host == "") host = "<local host>";
			}
			// With a valid IPv4 address an A record and the matching PTR are listed; otherwise
			// only a general instruction is given.
			if (IpUtils.IpAddressOk(ip))
			{
				sb.Append(host + ".  IN A  " + ip + nl);
				sb.Append("Reverse DNS (PTR, set by the owner of the address): " + ip + " -> " + host + nl);
			}
			else
				sb.Append(host + " must resolve (A record) to the public IP address of this server, and that address must" + nl
					+ "resolve back (PTR record, set by the owner of the address) to " + host + "." + nl);
			if (IpUtils.IpAddressOk(ip6))
				sb.Append(host + ".  IN AAAA  " + ip6 + nl + "Reverse DNS (PTR): " + ip6 + " -> " + host + nl);
			sb.Append(nl);

			foreach (string domain in domains)
			{
				// The underline has the domain's length: "example.com" gets 11 '=' characters.
				sb.Append(domain + nl + new string('=', domain.Length) + nl);
				sb.Append("MX:    " + domain + ".  IN MX 10  " + host + "." + nl);
				// With host H, a valid IPv4 address A and no IPv6, the value is "v=spf1 mx a:H
				// ip4:A ~all".
				string spf = "v=spf1 mx a:" + host + (IpUtils.IpAddressOk(ip) ? " ip4:" + ip : "") + (IpUtils.IpAddressOk(ip6) ? " ip6:" + ip6 : "") + " ~all";
				sb.Append("SPF:   " + domain + ".  IN TXT  " + Quote(spf) + nl);
				DomainKeysRec dkim = DomainsAndGroups.GetDomainKeysRec(connString, domain);
				// A record is shown only when one exists, is enabled, and has both a selector and
				// a private key.
				if (dkim == null || !dkim.Enabled || dkim.Selector == "" || dkim.PrivateKey == "")
					sb.Append("DKIM:  signing is not set up for this domain (Security - DKIM): set a selector and a key," + nl
						+ "       then publish the TXT record shown there." + nl);
				else
				{
					string record;
					try
					{
						// The key is turned into the DNS value here; a failure is caught per
						// domain, so the other domains are still listed.
						record = Quote(DKIMForm.GetDnsRecordValue(dkim.PrivateKey));
					}
					catch (Exception)
					{
						record = "(the private key of this domain is not valid: set a new one in Security - DKIM)";
					}
					sb.Append("DKIM:  " + dkim.Selector + "._domainkey." + domain + ".  IN TXT  " + record + nl);
				}
				// p=none asks receivers to take no action on failing mail and to send aggregate
				// reports to postmaster of the domain.
				sb.Append("DMARC: _dmarc." + domain + ".  IN TXT  " + Quote("v=DMARC1; p=none; rua=mailto:postmaster@" + domain) + nl + nl);
			}
			return sb.ToString();
		}

		// A TXT value in zone-file form: quoted strings of at most 255 characters
		private static string Quote(string value)
		{
			List<string> parts = new List<string>();
			// Cuts the value into 255-character pieces: 400 characters give a quoted 255 and a
			// quoted 145, joined by a space, and an empty value gives an empty string without
			// quotes.
			for (int i = 0; i < value.Length; i += 255)
				parts.Add("\"" + value.Substring(i, Math.Min(255, value.Length - i)) + "\"");
			return string.Join(" ", parts);
		}
	}
}
