using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;

namespace MailServerUi
{
	// DKIM signing of outgoing mail per local domain (the DKIM table through DomainKeysRec): selector, key, canonicalization, algorithm
	public class DKIMForm : Form
	{
		private readonly IServerSettings serverSettings;
		private readonly IServerOptions serverOptions;
		private readonly List<DomainKeysRec> records = new List<DomainKeysRec>();
		private DomainKeysRec current;
		private ListBox domainsListBox;
		private CheckBox enabledCheckBox;
		private TextBox selectorTextBox;
		private ComboBox canonicalizationComboBox;
		private ComboBox algorithmComboBox;
		private TextBox privateKeyTextBox;
		private TextBox dnsRecordTextBox;
		private Button generateButton;
		private Button checkDnsButton;
		private Button okButton;
		private Button cancelButton;

		public DKIMForm(IServerSettings serverSettings, IServerOptions serverOptions)
		{
			this.serverSettings = serverSettings;
			this.serverOptions = serverOptions;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			domainsListBox = new ListBox { Location = new Point(12, 28), Size = new Size(170, 342), IntegralHeight = false };
			enabledCheckBox = new CheckBox { Text = "Sign outgoing mail of this domain", Location = new Point(195, 28), AutoSize = true };
			selectorTextBox = new TextBox { Location = new Point(300, 54), Size = new Size(150, 20) };
			canonicalizationComboBox = new ComboBox { Location = new Point(300, 80), Size = new Size(150, 21), DropDownStyle = ComboBoxStyle.DropDownList };
			canonicalizationComboBox.Items.AddRange(new object[] { "simple/simple", "relaxed/simple", "simple/relaxed", "relaxed/relaxed" });
			algorithmComboBox = new ComboBox { Location = new Point(300, 107), Size = new Size(150, 21), DropDownStyle = ComboBoxStyle.DropDownList };
			algorithmComboBox.Items.AddRange(new object[] { "rsa-sha256", "rsa-sha1" });
			privateKeyTextBox = new TextBox { Location = new Point(195, 154), Size = new Size(393, 110), Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 8f) };
			generateButton = new Button { Text = "Generate Key", Location = new Point(488, 126), Size = new Size(100, 23) };
			dnsRecordTextBox = new TextBox { Location = new Point(195, 288), Size = new Size(393, 82), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
			checkDnsButton = new Button { Text = "Check DNS", Location = new Point(488, 262), Size = new Size(100, 23) };
			okButton = new Button { Text = "OK", Location = new Point(432, 382), Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Location = new Point(513, 382), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			domainsListBox.SelectedIndexChanged += domainsListBox_SelectedIndexChanged;
			generateButton.Click += generateButton_Click;
			checkDnsButton.Click += checkDnsButton_Click;
			privateKeyTextBox.Leave += (s, e) => ShowDnsRecord();
			selectorTextBox.Leave += (s, e) => ShowDnsRecord();
			okButton.Click += okButton_Click;
			Controls.AddRange(new Control[] {
				new Label { Text = "Local domains:", Location = new Point(12, 10), AutoSize = true }, domainsListBox, enabledCheckBox,
				new Label { Text = "Selector:", Location = new Point(195, 57), AutoSize = true }, selectorTextBox,
				new Label { Text = "Canonicalization:", Location = new Point(195, 83), AutoSize = true }, canonicalizationComboBox,
				new Label { Text = "Algorithm:", Location = new Point(195, 110), AutoSize = true }, algorithmComboBox,
				new Label { Text = "Private key (PEM):", Location = new Point(195, 136), AutoSize = true }, generateButton, privateKeyTextBox,
				new Label { Text = "DNS TXT record to publish:", Location = new Point(195, 270), AutoSize = true }, checkDnsButton, dnsRecordTextBox,
				okButton, cancelButton });
			Text = "DKIM";
			ClientSize = new Size(600, 417);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			CancelButton = cancelButton;
			Load += DKIMForm_Load;
		}

		private void DKIMForm_Load(object sender, EventArgs e)
		{
			try
			{
				foreach (string domain in DomainsAndGroups.GetDomainList(serverSettings.ConnectionString))
				{
					DomainKeysRec rec = DomainsAndGroups.GetDomainKeysRec(serverSettings.ConnectionString, domain)
						?? new DomainKeysRec { DomainName = domain, RsaSha = "rsa-sha256" };
					records.Add(rec);
					domainsListBox.Items.Add(domain);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if (domainsListBox.Items.Count > 0)
				domainsListBox.SelectedIndex = 0;
			else
				SetEditorEnabled(false);
		}

		private void SetEditorEnabled(bool enabled)
		{
			foreach (Control c in new Control[] { enabledCheckBox, selectorTextBox, canonicalizationComboBox, algorithmComboBox, privateKeyTextBox, generateButton, checkDnsButton })
				c.Enabled = enabled;
		}

		// Keeps what the editor shows in the current record
		private void StoreCurrent()
		{
			if (current == null) return;
			current.Enabled = enabledCheckBox.Checked;
			current.Selector = selectorTextBox.Text.Trim();
			current.Canonicalization = canonicalizationComboBox.Text;
			current.RsaSha = algorithmComboBox.Text;
			current.PrivateKey = privateKeyTextBox.Text.Trim();
		}

		private void domainsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			StoreCurrent();
			current = domainsListBox.SelectedIndex < 0 ? null : records[domainsListBox.SelectedIndex];
			if (current == null) return;
			enabledCheckBox.Checked = current.Enabled;
			selectorTextBox.Text = current.Selector;
			canonicalizationComboBox.SelectedIndex = Math.Max(0, canonicalizationComboBox.FindStringExact(current.Canonicalization));
			algorithmComboBox.SelectedIndex = Math.Max(0, algorithmComboBox.FindStringExact(current.RsaSha));
			privateKeyTextBox.Text = current.PrivateKey;
			ShowDnsRecord();
		}

		private void ShowDnsRecord()
		{
			if (current == null) return;
			string key = privateKeyTextBox.Text.Trim();
			if (key == "")
			{
				dnsRecordTextBox.Text = "(no key)";
				return;
			}
			try
			{
				string selector = selectorTextBox.Text.Trim() == "" ? "<selector>" : selectorTextBox.Text.Trim();
				dnsRecordTextBox.Text = "Name: " + selector + "._domainkey." + current.DomainName + Environment.NewLine
					+ "Value: " + GetDnsRecordValue(key);
			}
			catch (Exception)
			{
				dnsRecordTextBox.Text = "(the private key is not valid)";
			}
		}

		private async void generateButton_Click(object sender, EventArgs e)
		{
			if (privateKeyTextBox.Text.Trim() != "" && MessageBox.Show("Replace the private key of " + current.DomainName + " with a new one?\r\nThe new public key must then be published in DNS.",
				"DKIM", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			DomainKeysRec rec = current;
			Cursor = Cursors.WaitCursor;
			generateButton.Enabled = false;
			try
			{
				string key = await Task.Run(() => GenerateKey(2048));
				if (rec != current)
					rec.PrivateKey = key;
				else
				{
					privateKeyTextBox.Text = key;
					if (selectorTextBox.Text.Trim() == "")
						selectorTextBox.Text = "mail" + DateTime.Now.ToString("yyyyMM");
				}
			}
			finally
			{
				Cursor = Cursors.Default;
				generateButton.Enabled = true;
			}
			ShowDnsRecord();
		}

		private async void checkDnsButton_Click(object sender, EventArgs e)
		{
			string selector = selectorTextBox.Text.Trim();
			if (selector == "" || privateKeyTextBox.Text.Trim() == "")
			{
				MessageBox.Show("Please enter the selector and the private key first", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			string name = selector + "._domainkey." + current.DomainName;
			Cursor = Cursors.WaitCursor;
			checkDnsButton.Enabled = false;
			try
			{
				string expected = PublicKeyBase64(privateKeyTextBox.Text.Trim());
				string errorStr = "";
				// off the UI thread: the resolver service client waits on an async call
				List<TXTRecord> found = await Task.Run(() =>
				{
					bool error = false;
					return TXTResolver.GetTXTRecords(serverOptions.CurrentDnsServer, name, serverOptions.UseMXService, 1000 * serverOptions.DnsTimeout, ref error, ref errorStr);
				});
				string published = found == null ? "" : string.Concat(found.Select(r => r.Record));
				Match p = Regex.Match(Regex.Replace(published, @"\s+", ""), @"(?:^|;)p=([^;]*)");
				if (!p.Success)
					MessageBox.Show("No DKIM key is published at " + name + (errorStr != "" ? "\r\n" + errorStr : ""), "DKIM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				else if (p.Groups[1].Value == expected)
					MessageBox.Show("The key published at " + name + " matches the private key.", "DKIM", MessageBoxButtons.OK, MessageBoxIcon.Information);
				else
					MessageBox.Show("The key published at " + name + " does NOT match the private key.", "DKIM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor = Cursors.Default;
				checkDnsButton.Enabled = true;
			}
		}

		private async void okButton_Click(object sender, EventArgs e)
		{
			StoreCurrent();
			for (int i = 0; i < records.Count; i++)
			{
				DomainKeysRec rec = records[i];
				string error = null;
				if (rec.Enabled && !Regex.IsMatch(rec.Selector, @"^[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?)*$"))
					error = "Please enter a valid selector (letters, digits and hyphens)";
				else if (rec.Enabled && rec.PrivateKey == "")
					error = "Please enter or generate the private key";
				else if (rec.PrivateKey != "" && !KeyIsValid(rec.PrivateKey))
					error = "The private key is not a valid RSA private key";
				if (error != null)
				{
					domainsListBox.SelectedIndex = i;
					MessageBox.Show(error + " (" + rec.DomainName + ")", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			}
			okButton.Enabled = false;
			try
			{
				foreach (DomainKeysRec rec in records)
					await DomainsAndGroups.UpdateDomainKeysRecAsync(serverSettings.ConnectionString, rec);
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				okButton.Enabled = true;
			}
		}

		#region Keys: PKCS#1 PEM private keys, SubjectPublicKeyInfo public keys (DER written here, read by DKIMUtils)

		// A new RSA key as a PKCS#1 PEM private key ("BEGIN RSA PRIVATE KEY")
		internal static string GenerateKey(int bits)
		{
			RSAParameters p;
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(bits))
			{
				p = rsa.ExportParameters(true);
				rsa.PersistKeyInCsp = false;
			}
			byte[] der = Der(0x30, DerInt(new byte[] { 0 }), DerInt(p.Modulus), DerInt(p.Exponent), DerInt(p.D), DerInt(p.P), DerInt(p.Q),
				DerInt(p.DP), DerInt(p.DQ), DerInt(p.InverseQ));
			string b64 = Convert.ToBase64String(der);
			StringBuilder sb = new StringBuilder("-----BEGIN RSA PRIVATE KEY-----\r\n");
			for (int i = 0; i < b64.Length; i += 64)
				sb.Append(b64.Substring(i, Math.Min(64, b64.Length - i)) + "\r\n");
			return sb.Append("-----END RSA PRIVATE KEY-----").ToString();
		}

		// The "v=DKIM1; k=rsa; p=..." value of the TXT record for a private key
		internal static string GetDnsRecordValue(string privateKey)
		{
			return "v=DKIM1; k=rsa; p=" + PublicKeyBase64(privateKey);
		}

		private static bool KeyIsValid(string privateKey)
		{
			try
			{
				PublicKeyBase64(privateKey);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		// Base64 SubjectPublicKeyInfo of the public half of a private key (PKCS#1 or PKCS#8, PEM or bare base64, or .NET XML)
		internal static string PublicKeyBase64(string privateKey)
		{
			RSAParameters key = Galranex.MailServer.DKIM.DKIMUtils.ReadPrivateKey(privateKey);
			byte[] rsaPublicKey = Der(0x30, DerInt(key.Modulus), DerInt(key.Exponent));
			byte[] algorithm = Der(0x30, new byte[] { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 }, new byte[] { 0x05, 0x00 });
			return Convert.ToBase64String(Der(0x30, algorithm, Der(0x03, new byte[] { 0 }, rsaPublicKey)));
		}

		private static byte[] Der(byte tag, params byte[][] parts)
		{
			int len = parts.Sum(x => x.Length);
			MemoryStream ms = new MemoryStream();
			ms.WriteByte(tag);
			if (len < 0x80)
				ms.WriteByte((byte)len);
			else
			{
				byte[] l = Enumerable.Reverse(BitConverter.GetBytes(len)).SkipWhile(b => b == 0).ToArray();
				ms.WriteByte((byte)(0x80 | l.Length));
				ms.Write(l, 0, l.Length);
			}
			foreach (byte[] part in parts)
				ms.Write(part, 0, part.Length);
			return ms.ToArray();
		}

		private static byte[] DerInt(byte[] value)
		{
			byte[] v = value.SkipWhile(b => b == 0).ToArray();
			if (v.Length == 0 || v[0] >= 0x80) v = new byte[] { 0 }.Concat(v).ToArray();
			return Der(0x02, v);
		}

		#endregion
	}
}
