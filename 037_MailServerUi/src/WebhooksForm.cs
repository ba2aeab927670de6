/*
 * A modal dialog that edits webhook settings: three URL slots with enabled flags, plus event,
 * timeout and log options. The options are bound through bindingSource to one WebhookOptions
 * object made in the constructor. The URL slots are filled from a new WebhookList when the form
 * loads. OK validates the URLs, pushes the bound edits into the options, writes the slots back
 * through WebhookList and saves the options. It then closes the dialog; Cancel closes it through
 * the designer's DialogResult without calling either save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Webhooks;
using System.Diagnostics;

namespace MailServerUi
{
	public class WebhooksForm : System.Windows.Forms.Form
	{        
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.TextBox webhook1Edit;
		private System.Windows.Forms.TextBox webhook2Edit;
		private System.Windows.Forms.TextBox webhook3Edit;
		private System.Windows.Forms.CheckBox webhook1EnabledCheckbox;
		private System.Windows.Forms.CheckBox webhook2EnabledCheckbox;
		private System.Windows.Forms.CheckBox webhook3EnabledCheckbox;
		private System.Windows.Forms.Label postInfoLabel;
		private System.Windows.Forms.CheckBox serverStartCheckbox;
		private System.Windows.Forms.CheckBox serverStopCheckbox;
		private System.Windows.Forms.CheckBox smtpConnectCheckbox;
		private System.Windows.Forms.CheckBox smtpDisconnectCheckbox;
		private System.Windows.Forms.CheckBox smtpLoginCheckbox;
		private System.Windows.Forms.CheckBox smtpLogoutCheckbox;
		private System.Windows.Forms.CheckBox smtpRelayCheckbox;
		private System.Windows.Forms.CheckBox includeBodyCheckbox;
		private System.Windows.Forms.CheckBox imapLoginCheckbox;
		private System.Windows.Forms.CheckBox imapLogoutCheckbox;
		private System.Windows.Forms.CheckBox imapConnectCheckbox;
		private System.Windows.Forms.CheckBox imapDisconnectCheckbox;
		private System.Windows.Forms.CheckBox pop3ConnectCheckbox;
		private System.Windows.Forms.CheckBox pop3DisconnectCheckbox;
		private System.Windows.Forms.CheckBox pop3LoginCheckbox;
		private System.Windows.Forms.CheckBox pop3LogoutCheckbox;
		/// <summary>
		/// The one object behind bindingSource; the event checkboxes, the timeout box and the log
		/// box all read and write its properties.
		/// </summary>
		private WebhookOptions webhookOptions = null;
		private System.Windows.Forms.BindingSource bindingSource;
		private System.Windows.Forms.Label timeoutLabel;
		private System.Windows.Forms.NumericUpDown timeoutNumericUpDown;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.ComponentModel.IContainer components = null;

		public WebhooksForm()
		{
			InitializeComponent();

			webhookOptions = new WebhookOptions();
			// Adding the instance makes it the current item that the designer bindings edit.
			bindingSource.Add(webhookOptions);
			// Sets the starting state; smtpRelayCheckbox_CheckedChanged keeps the two boxes in
			// step after this.
			includeBodyCheckbox.Enabled = smtpRelayCheckbox.Checked;
		}

		#region Methods
			
		private void okButton_Click(object sender, System.EventArgs e)
		{
			if (ValidateWebhooks())
			{
				// Pushes any pending control edits into webhookOptions so that Save below writes
				// what is on screen.
				bindingSource.EndEdit();

				// if relay not checked, include body is not
				if (!smtpRelayCheckbox.Checked)
				{
					includeBodyCheckbox.Checked = false;
				}

				// URL slots and event options go to two separate stores, each through its own save
				// call.
				SaveWebhooks();
				webhookOptions.Save();

				// Setting DialogResult closes the modal form; on failure it stays unset and the
				// dialog remains open.
				DialogResult = DialogResult.OK;
			}
			else
			{
				// ValidateWebhook has already moved focus to the first bad box.
				MessageBox.Show("URL must begin with http:// or https://", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		
		#endregion

		/// <summary>
		/// The else-if chain stops at the first failing slot, so focus lands only there; if slots 1
		/// and 2 are both bad, slot 1 is focused.
		/// </summary>
		private bool ValidateWebhooks()
		{
			bool result = true;
			if (!ValidateWebhook(webhook1Edit, webhook1EnabledCheckbox))
			{
				result = false;
			}
			else if (!ValidateWebhook(webhook2Edit, webhook2EnabledCheckbox))
			{
				result = false;
			}
			else if (!ValidateWebhook(webhook3Edit, webhook3EnabledCheckbox))
			{
				result = false;
			}
			return result;
		}

		private bool ValidateWebhook(TextBox textBox, CheckBox checkBox)
		{
			if (!checkBox.Checked || textBox.Text == "")
			{
				return true;
			}
			else
			{
				bool result = textBox.Text.ToLower().StartsWith("http://") || 
						textBox.Text.ToLower().StartsWith("https://");
				if (!result)
				{
					textBox.Focus();
				}
				return result;
			}
		}

		private void SaveWebhooks()
		{
			// Clear drops anything the new list already holds, since Loadwebhooks reads records
			// from a freshly built list.
			WebhookList list = new WebhookList();
			list.Clear();
			// Empty boxes are skipped, so later entries move up: text only in box 3 is saved as
			// the first record and reloads into box 1.
			if (webhook1Edit.Text != "")
			{
				WebhookRecord item = new WebhookRecord();
				item.Url = webhook1Edit.Text;
				item.Enabled = webhook1EnabledCheckbox.Checked;
				list.Add(item);
			}
			if (webhook2Edit.Text != "")
			{
				WebhookRecord item = new WebhookRecord();
				item.Url = webhook2Edit.Text;
				item.Enabled = webhook2EnabledCheckbox.Checked;
				list.Add(item);
			}
			if (webhook3Edit.Text != "")
			{
				WebhookRecord item = new WebhookRecord();
				item.Url = webhook3Edit.Text;
				item.Enabled = webhook3EnabledCheckbox.Checked;
				list.Add(item);
			}
			list.SaveToFile();
		}

		/// <summary>
		/// Only the first three records are shown; SaveWebhooks rebuilds the list from the boxes,
		/// so any further records are not written back.
		/// </summary>
		private void Loadwebhooks()
		{
			WebhookList list = new WebhookList();
			if (list.Count > 0)
			{
				webhook1Edit.Text = list[0].Url;
				webhook1EnabledCheckbox.Checked = list[0].Enabled;
			}
			if (list.Count > 1)
			{
				webhook2Edit.Text = list[1].Url;
				webhook2EnabledCheckbox.Checked = list[1].Enabled;
			}
			if (list.Count > 2)
			{
				webhook3Edit.Text = list[2].Url;
				webhook3EnabledCheckbox.Checked = list[2].Enabled;
			}
		}

		private void WebhooksForm_Load(object sender, EventArgs e)
		{
			Loadwebhooks();
		}

		private void smtpRelayCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			includeBodyCheckbox.Enabled = smtpRelayCheckbox.Checked;
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the webhooks documentation page through the shell's default handler.
			Process.Start("https://www.galranex.com/rootpages/MailServerNet/Documents/Webhooks.aspx");
		}

		#region Classes
		/// <summary>
		/// components owns bindingSource, so disposing it also releases the binding source.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.webhook1Edit = new System.Windows.Forms.TextBox();
            this.webhook2Edit = new System.Windows.Forms.TextBox();
            this.webhook3Edit = new System.Windows.Forms.TextBox();
            this.webhook1EnabledCheckbox = new System.Windows.Forms.CheckBox();
            this.webhook2EnabledCheckbox = new System.Windows.Forms.CheckBox();
            this.webhook3EnabledCheckbox = new System.Windows.Forms.CheckBox();
            this.postInfoLabel = new System.Windows.Forms.Label();
            this.serverStartCheckbox = new System.Windows.Forms.CheckBox();
            this.bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.serverStopCheckbox = new System.Windows.Forms.CheckBox();
            this.smtpConnectCheckbox = new System.Windows.Forms.CheckBox();
            this.smtpDisconnectCheckbox = new System.Windows.Forms.CheckBox();
            this.smtpLoginCheckbox = new System.Windows.Forms.CheckBox();
            this.smtpLogoutCheckbox = new System.Windows.Forms.CheckBox();
            this.smtpRelayCheckbox = new System.Windows.Forms.CheckBox();
            this.includeBodyCheckbox = new System.Windows.Forms.CheckBox();
            this.imapLoginCheckbox = new System.Windows.Forms.CheckBox();
            this.imapLogoutCheckbox = new System.Windows.Forms.CheckBox();
            this.imapConnectCheckbox = new System.Windows.Forms.CheckBox();
            this.imapDisconnectCheckbox = new System.Windows.Forms.CheckBox();
            this.pop3ConnectCheckbox = new System.Windows.Forms.CheckBox();
            this.pop3DisconnectCheckbox = new System.Windows.Forms.CheckBox();
            this.pop3LoginCheckbox = new System.Windows.Forms.CheckBox();
            this.pop3LogoutCheckbox = new System.Windows.Forms.CheckBox();
            this.timeoutLabel = new System.Windows.Forms.Label();
            this.timeoutNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.timeoutNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(269, 390);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 26;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(350, 390);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 27;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // webhook1Edit
            // 
            this.webhook1Edit.Location = new System.Drawing.Point(17, 14);
            this.webhook1Edit.Name = "webhook1Edit";
            this.webhook1Edit.Size = new System.Drawing.Size(343, 20);
            this.webhook1Edit.TabIndex = 0;
            // 
            // webhook2Edit
            // 
            this.webhook2Edit.Location = new System.Drawing.Point(17, 50);
            this.webhook2Edit.Name = "webhook2Edit";
            this.webhook2Edit.Size = new System.Drawing.Size(343, 20);
            this.webhook2Edit.TabIndex = 2;
            // 
            // webhook3Edit
            // 
            this.webhook3Edit.Location = new System.Drawing.Point(17, 86);
            this.webhook3Edit.Name = "webhook3Edit";
            this.webhook3Edit.Size = new System.Drawing.Size(341, 20);
            this.webhook3Edit.TabIndex = 4;
            // 
            // webhook1EnabledCheckbox
            // 
            this.webhook1EnabledCheckbox.AutoSize = true;
            this.webhook1EnabledCheckbox.Location = new System.Drawing.Point(376, 16);
            this.webhook1EnabledCheckbox.Name = "webhook1EnabledCheckbox";
            this.webhook1EnabledCheckbox.Size = new System.Drawing.Size(65, 17);
            this.webhook1EnabledCheckbox.TabIndex = 1;
            this.webhook1EnabledCheckbox.Text = "Enabled";
            this.webhook1EnabledCheckbox.UseVisualStyleBackColor = true;
            // 
            // webhook2EnabledCheckbox
            // 
            this.webhook2EnabledCheckbox.AutoSize = true;
            this.webhook2EnabledCheckbox.Location = new System.Drawing.Point(376, 52);
            this.webhook2EnabledCheckbox.Name = "webhook2EnabledCheckbox";
            this.webhook2EnabledCheckbox.Size = new System.Drawing.Size(65, 17);
            this.webhook2EnabledCheckbox.TabIndex = 3;
            this.webhook2EnabledCheckbox.Text = "Enabled";
            this.webhook2EnabledCheckbox.UseVisualStyleBackColor = true;
            // 
            // webhook3EnabledCheckbox
            // 
            this.webhook3EnabledCheckbox.AutoSize = true;
            this.webhook3EnabledCheckbox.Location = new System.Drawing.Point(376, 88);
            this.webhook3EnabledCheckbox.Name = "webhook3EnabledCheckbox";
            this.webhook3EnabledCheckbox.Size = new System.Drawing.Size(65, 17);
            this.webhook3EnabledCheckbox.TabIndex = 5;
            this.webhook3EnabledCheckbox.Text = "Enabled";
            this.webhook3EnabledCheckbox.UseVisualStyleBackColor = true;
            // 
            // postInfoLabel
            // 
            this.postInfoLabel.AutoSize = true;
            this.postInfoLabel.Location = new System.Drawing.Point(14, 156);
            this.postInfoLabel.Name = "postInfoLabel";
            this.postInfoLabel.Size = new System.Drawing.Size(110, 13);
            this.postInfoLabel.TabIndex = 9;
            this.postInfoLabel.Text = "Post following events:";
            // 
            // serverStartCheckbox
            // 
            this.serverStartCheckbox.AutoSize = true;
            this.serverStartCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "ServerStart", true));
            this.serverStartCheckbox.Location = new System.Drawing.Point(14, 182);
            this.serverStartCheckbox.Name = "serverStartCheckbox";
            this.serverStartCheckbox.Size = new System.Drawing.Size(78, 17);
            this.serverStartCheckbox.TabIndex = 10;
            this.serverStartCheckbox.Text = "server.start";
            this.serverStartCheckbox.UseVisualStyleBackColor = true;
            // 
            // bindingSource
            // 
            this.bindingSource.DataSource = typeof(Galranex.MailServer.Interfaces.IWebhookOptions);
            // 
            // serverStopCheckbox
            // 
            this.serverStopCheckbox.AutoSize = true;
            this.serverStopCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "ServerStop", true));
            this.serverStopCheckbox.Location = new System.Drawing.Point(14, 206);
            this.serverStopCheckbox.Name = "serverStopCheckbox";
            this.serverStopCheckbox.Size = new System.Drawing.Size(78, 17);
            this.serverStopCheckbox.TabIndex = 11;
            this.serverStopCheckbox.Text = "server.stop";
            this.serverStopCheckbox.UseVisualStyleBackColor = true;
            // 
            // smtpConnectCheckbox
            // 
            this.smtpConnectCheckbox.AutoSize = true;
            this.smtpConnectCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "SmtpConnect", true));
            this.smtpConnectCheckbox.Location = new System.Drawing.Point(14, 230);
            this.smtpConnectCheckbox.Name = "smtpConnectCheckbox";
            this.smtpConnectCheckbox.Size = new System.Drawing.Size(90, 17);
            this.smtpConnectCheckbox.TabIndex = 12;
            this.smtpConnectCheckbox.Text = "smtp.connect";
            this.smtpConnectCheckbox.UseVisualStyleBackColor = true;
            // 
            // smtpDisconnectCheckbox
            // 
            this.smtpDisconnectCheckbox.AutoSize = true;
            this.smtpDisconnectCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "SmtpDisconnect", true));
            this.smtpDisconnectCheckbox.Location = new System.Drawing.Point(14, 254);
            this.smtpDisconnectCheckbox.Name = "smtpDisconnectCheckbox";
            this.smtpDisconnectCheckbox.Size = new System.Drawing.Size(103, 17);
            this.smtpDisconnectCheckbox.TabIndex = 13;
            this.smtpDisconnectCheckbox.Text = "smtp.disconnect";
            this.smtpDisconnectCheckbox.UseVisualStyleBackColor = true;
            // 
            // smtpLoginCheckbox
            // 
            this.smtpLoginCheckbox.AutoSize = true;
            this.smtpLoginCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "SmtpLogin", true));
            this.smtpLoginCheckbox.Location = new System.Drawing.Point(14, 278);
            this.smtpLoginCheckbox.Name = "smtpLoginCheckbox";
            this.smtpLoginCheckbox.Size = new System.Drawing.Size(73, 17);
            this.smtpLoginCheckbox.TabIndex = 14;
            this.smtpLoginCheckbox.Text = "smtp.login";
            this.smtpLoginCheckbox.UseVisualStyleBackColor = true;
            // 
            // smtpLogoutCheckbox
            // 
            this.smtpLogoutCheckbox.AutoSize = true;
            this.smtpLogoutCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "SmtpLogout", true));
            this.smtpLogoutCheckbox.Location = new System.Drawing.Point(14, 302);
            this.smtpLogoutCheckbox.Name = "smtpLogoutCheckbox";
            this.smtpLogoutCheckbox.Size = new System.Drawing.Size(80, 17);
            this.smtpLogoutCheckbox.TabIndex = 15;
            this.smtpLogoutCheckbox.Text = "smtp.logout";
            this.smtpLogoutCheckbox.UseVisualStyleBackColor = true;
            // 
            // smtpRelayCheckbox
            // 
            this.smtpRelayCheckbox.AutoSize = true;
            this.smtpRelayCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "SmtpRelay", true));
            this.smtpRelayCheckbox.Location = new System.Drawing.Point(14, 326);
            this.smtpRelayCheckbox.Name = "smtpRelayCheckbox";
            this.smtpRelayCheckbox.Size = new System.Drawing.Size(73, 17);
            this.smtpRelayCheckbox.TabIndex = 16;
            this.smtpRelayCheckbox.Text = "smtp.relay";
            this.smtpRelayCheckbox.UseVisualStyleBackColor = true;
            this.smtpRelayCheckbox.CheckedChanged += new System.EventHandler(this.smtpRelayCheckbox_CheckedChanged);
            // 
            // includeBodyCheckbox
            // 
            this.includeBodyCheckbox.AutoSize = true;
            this.includeBodyCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "IncludeBody", true));
            this.includeBodyCheckbox.Location = new System.Drawing.Point(14, 349);
            this.includeBodyCheckbox.Name = "includeBodyCheckbox";
            this.includeBodyCheckbox.Size = new System.Drawing.Size(170, 17);
            this.includeBodyCheckbox.TabIndex = 17;
            this.includeBodyCheckbox.Text = "Include message body (DATA)";
            this.includeBodyCheckbox.UseVisualStyleBackColor = true;
            // 
            // imapLoginCheckbox
            // 
            this.imapLoginCheckbox.AutoSize = true;
            this.imapLoginCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "ImapLogin", true));
            this.imapLoginCheckbox.Location = new System.Drawing.Point(262, 229);
            this.imapLoginCheckbox.Name = "imapLoginCheckbox";
            this.imapLoginCheckbox.Size = new System.Drawing.Size(73, 17);
            this.imapLoginCheckbox.TabIndex = 20;
            this.imapLoginCheckbox.Text = "imap.login";
            this.imapLoginCheckbox.UseVisualStyleBackColor = true;
            // 
            // imapLogoutCheckbox
            // 
            this.imapLogoutCheckbox.AutoSize = true;
            this.imapLogoutCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "ImapLogout", true));
            this.imapLogoutCheckbox.Location = new System.Drawing.Point(262, 254);
            this.imapLogoutCheckbox.Name = "imapLogoutCheckbox";
            this.imapLogoutCheckbox.Size = new System.Drawing.Size(80, 17);
            this.imapLogoutCheckbox.TabIndex = 21;
            this.imapLogoutCheckbox.Text = "imap.logout";
            this.imapLogoutCheckbox.UseVisualStyleBackColor = true;
            // 
            // imapConnectCheckbox
            // 
            this.imapConnectCheckbox.AutoSize = true;
            this.imapConnectCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "ImapConnect", true));
            this.imapConnectCheckbox.Location = new System.Drawing.Point(262, 182);
            this.imapConnectCheckbox.Name = "imapConnectCheckbox";
            this.imapConnectCheckbox.Size = new System.Drawing.Size(90, 17);
            this.imapConnectCheckbox.TabIndex = 18;
            this.imapConnectCheckbox.Text = "imap.connect";
            this.imapConnectCheckbox.UseVisualStyleBackColor = true;
            // 
            // imapDisconnectCheckbox
            // 
            this.imapDisconnectCheckbox.AutoSize = true;
            this.imapDisconnectCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "ImapDisconnect", true));
            this.imapDisconnectCheckbox.Location = new System.Drawing.Point(262, 206);
            this.imapDisconnectCheckbox.Name = "imapDisconnectCheckbox";
            this.imapDisconnectCheckbox.Size = new System.Drawing.Size(103, 17);
            this.imapDisconnectCheckbox.TabIndex = 19;
            this.imapDisconnectCheckbox.Text = "imap.disconnect";
            this.imapDisconnectCheckbox.UseVisualStyleBackColor = true;
            // 
            // pop3ConnectCheckbox
            // 
            this.pop3ConnectCheckbox.AutoSize = true;
            this.pop3ConnectCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "Pop3Connect", true));
            this.pop3ConnectCheckbox.Location = new System.Drawing.Point(262, 278);
            this.pop3ConnectCheckbox.Name = "pop3ConnectCheckbox";
            this.pop3ConnectCheckbox.Size = new System.Drawing.Size(92, 17);
            this.pop3ConnectCheckbox.TabIndex = 22;
            this.pop3ConnectCheckbox.Text = "pop3.connect";
            this.pop3ConnectCheckbox.UseVisualStyleBackColor = true;
            // 
            // pop3DisconnectCheckbox
            // 
            this.pop3DisconnectCheckbox.AutoSize = true;
            this.pop3DisconnectCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "Pop3Disconnect", true));
            this.pop3DisconnectCheckbox.Location = new System.Drawing.Point(262, 302);
            this.pop3DisconnectCheckbox.Name = "pop3DisconnectCheckbox";
            this.pop3DisconnectCheckbox.Size = new System.Drawing.Size(105, 17);
            this.pop3DisconnectCheckbox.TabIndex = 23;
            this.pop3DisconnectCheckbox.Text = "pop3.disconnect";
            this.pop3DisconnectCheckbox.UseVisualStyleBackColor = true;
            // 
            // pop3LoginCheckbox
            // 
            this.pop3LoginCheckbox.AutoSize = true;
            this.pop3LoginCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "Pop3Login", true));
            this.pop3LoginCheckbox.Location = new System.Drawing.Point(262, 326);
            this.pop3LoginCheckbox.Name = "pop3LoginCheckbox";
            this.pop3LoginCheckbox.Size = new System.Drawing.Size(75, 17);
            this.pop3LoginCheckbox.TabIndex = 24;
            this.pop3LoginCheckbox.Text = "pop3.login";
            this.pop3LoginCheckbox.UseVisualStyleBackColor = true;
            // 
            // pop3LogoutCheckbox
            // 
            this.pop3LogoutCheckbox.AutoSize = true;
            this.pop3LogoutCheckbox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "Pop3Logout", true));
            this.pop3LogoutCheckbox.Location = new System.Drawing.Point(262, 353);
            this.pop3LogoutCheckbox.Name = "pop3LogoutCheckbox";
            this.pop3LogoutCheckbox.Size = new System.Drawing.Size(82, 17);
            this.pop3LogoutCheckbox.TabIndex = 25;
            this.pop3LogoutCheckbox.Text = "pop3.logout";
            this.pop3LogoutCheckbox.UseVisualStyleBackColor = true;
            // 
            // timeoutLabel
            // 
            this.timeoutLabel.AutoSize = true;
            this.timeoutLabel.Location = new System.Drawing.Point(18, 124);
            this.timeoutLabel.Name = "timeoutLabel";
            this.timeoutLabel.Size = new System.Drawing.Size(82, 13);
            this.timeoutLabel.TabIndex = 6;
            this.timeoutLabel.Text = "Timeout (msec):";
            // 
            // timeoutNumericUpDown
            // 
            this.timeoutNumericUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Value", this.bindingSource, "Timeout", true));
            this.timeoutNumericUpDown.Increment = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.timeoutNumericUpDown.Location = new System.Drawing.Point(106, 120);
            this.timeoutNumericUpDown.Maximum = new decimal(new int[] {
            20000,
            0,
            0,
            0});
            this.timeoutNumericUpDown.Minimum = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.timeoutNumericUpDown.Name = "timeoutNumericUpDown";
            this.timeoutNumericUpDown.Size = new System.Drawing.Size(78, 20);
            this.timeoutNumericUpDown.TabIndex = 7;
            this.timeoutNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.timeoutNumericUpDown.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.bindingSource, "Log", true));
            this.checkBox1.Location = new System.Drawing.Point(262, 122);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(168, 17);
            this.checkBox1.TabIndex = 8;
            this.checkBox1.Text = "Log (Errors are always logged)";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(6, 379);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(115, 13);
            this.linkLabel1.TabIndex = 28;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Read about webhooks";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // WebhooksForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(460, 425);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.timeoutNumericUpDown);
            this.Controls.Add(this.timeoutLabel);
            this.Controls.Add(this.pop3LogoutCheckbox);
            this.Controls.Add(this.pop3LoginCheckbox);
            this.Controls.Add(this.pop3DisconnectCheckbox);
            this.Controls.Add(this.pop3ConnectCheckbox);
            this.Controls.Add(this.imapDisconnectCheckbox);
            this.Controls.Add(this.imapConnectCheckbox);
            this.Controls.Add(this.imapLogoutCheckbox);
            this.Controls.Add(this.imapLoginCheckbox);
            this.Controls.Add(this.includeBodyCheckbox);
            this.Controls.Add(this.smtpRelayCheckbox);
            this.Controls.Add(this.smtpLogoutCheckbox);
            this.Controls.Add(this.smtpLoginCheckbox);
            this.Controls.Add(this.smtpDisconnectCheckbox);
            this.Controls.Add(this.smtpConnectCheckbox);
            this.Controls.Add(this.serverStopCheckbox);
            this.Controls.Add(this.serverStartCheckbox);
            this.Controls.Add(this.postInfoLabel);
            this.Controls.Add(this.webhook3EnabledCheckbox);
            this.Controls.Add(this.webhook2EnabledCheckbox);
            this.Controls.Add(this.webhook1EnabledCheckbox);
            this.Controls.Add(this.webhook3Edit);
            this.Controls.Add(this.webhook2Edit);
            this.Controls.Add(this.webhook1Edit);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebhooksForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Webhooks";
            this.Load += new System.EventHandler(this.WebhooksForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.timeoutNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
