/*
 * A four-page setup wizard for a mail server. The pages collect a domain with its first user, then
 * remote delivery settings, then whether SMTP authentication is on, and end on a finish page.
 * Form1_Load clips the tab headers away, so the Next buttons are the only way between pages, and
 * each one saves its page before moving on. Every database call uses
 * serverSettings.ConnectionString. serverOptions is loaded once in Form1_Load and shared by the
 * delivery and auth steps, which write it back with Update.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.IO;
using System.Drawing;
using Galranex.Web;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Data;
using System.Net;
using System.Text;

using Galranex.MailServer.Settings;
using Galranex.Internet;
#pragma warning disable CS0169
namespace MailServerUi
{
	public class ServerWizardForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage domainTabPage;
		private System.Windows.Forms.TabPage deliveryTabPage;
		private System.Windows.Forms.TextBox domainNameTextBox;
		private System.Windows.Forms.Label domainNameLabel;
		private System.Windows.Forms.Panel userPanel;
		private System.Windows.Forms.Label createUserLabel;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.Label confirmPasswordLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.TextBox confirmPasswordTextBox;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Button domainNextButton;
		private System.Windows.Forms.Panel remoteDeliveryPanel;
		private System.Windows.Forms.CheckBox remoteDeliveryCheckBox;
		private System.Windows.Forms.Button deliveryNextButton;
		private System.Windows.Forms.LinkLabel dnsLinkLabel;
		private System.Windows.Forms.Label dnsServerLabel;
		private System.Windows.Forms.TextBox dnsServerTextBox;
		private System.Windows.Forms.Label bouncesExplanationLabel;
		private System.Windows.Forms.Label bouncesLabel;
		private System.Windows.Forms.TextBox bounceTextBox;
		private System.Windows.Forms.TabPage authTabPage;
		private System.Windows.Forms.TabPage finishTabPage;
		private System.Windows.Forms.Button authNextButton;
		private System.Windows.Forms.Button finishButton;
		private System.Windows.Forms.Label authExplanationLabel1;
		private System.Windows.Forms.CheckBox authCheckBox;
		private System.Windows.Forms.Label authExplanationLabel;
		private System.Windows.Forms.LinkLabel doneLinkLabel;
		private System.Windows.Forms.Label localHostExplanationLabel;
		private System.Windows.Forms.TextBox localHostTextBox;
		private System.Windows.Forms.Label localHostLabel;
		/// <summary>
		/// Supplies the connection string and UsersPath used for every insert, lookup and options
		/// update in this form.
		/// </summary>
		private IServerSettings serverSettings = new XmlServerSettings(true);
		/// <summary>
		/// Stays null until Form1_Load runs, so any handler that reads it depends on the form
		/// having loaded.
		/// </summary>
		private SqlServerOptions serverOptions = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public ServerWizardForm()
		{
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			
		}

	
		private void domainNameTextBox_TextChanged(object sender, System.EventArgs e)
		{
			// Clearing the box afterwards does not hide the user panel or disable Next again; this
			// handler only ever reveals and enables.
			if (domainNameTextBox.Text!="")
			{
				if(!userPanel.Visible)
				{
					userPanel.Visible = true;
				}
				if(!domainNextButton.Enabled)
					domainNextButton.Enabled = true;
			}
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			// The region is the page rectangle in tab control coordinates. With tabs aligned to
			// the bottom, the 534x381 control is cut to the 526x355 page at (4,4), so the header
			// strip falls outside and cannot be clicked.
			tabControl.Region = new Region(new RectangleF(domainTabPage.Left, domainTabPage.Top,
				domainTabPage.Width, domainTabPage.Height));
			foreach(TabPage tp in tabControl.TabPages)
			{
				tp.BackColor = SystemColors.Control;
				tp.BorderStyle = BorderStyle.Fixed3D;
			}
			// Options come from the same connection string that the later steps update.
			serverOptions = SqlServerOptions.Create(serverSettings.ConnectionString);
		}

		private void domainNextButton_Click(object sender, System.EventArgs e)
		{	
			// verify data
			if (userNameTextBox.Text=="")
			{
				MessageBox.Show("Please specify the user name", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				userNameTextBox.Focus();
			}
			else if (passwordTextBox.Text=="")
			{
				MessageBox.Show("Please specify the password", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				passwordTextBox.Focus();
			}
			else if(string.Compare(passwordTextBox.Text, confirmPasswordTextBox.Text, false)!= 0)
			{
				MessageBox.Show("Password and confirm password do not match", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				passwordTextBox.Focus();
			}
			else
			{
				// do it!
				try
				{
					// AddDomainAndUser shows its own error and rethrows, which the catch below
					// uses to stay on this page.
					AddDomainAndUser(domainNameTextBox.Text, userNameTextBox.Text, passwordTextBox.Text);
				}
				catch
				{
					// the error has already been shown; stay on this tab
					return;
				}
			
				// move to the next tab
				tabControl.SelectedIndex = 1;

				bounceTextBox.Text = serverOptions.BouncesFrom;
				if(bounceTextBox.Text=="")
					bounceTextBox.Text = "mailer-daemon@"+domainNameTextBox.Text;

				dnsServerTextBox.Text = serverOptions.DnsServers;

				localHostTextBox.Text = serverOptions.LocalHost;
				if(localHostTextBox.Text=="")
					localHostTextBox.Text = "mail."+domainNameTextBox.Text;
				remoteDeliveryCheckBox.Checked = serverOptions.AllowRemoteDelivery;
				// Setting Checked fires the CheckedChanged handler, but the panel is also set here
				// so that it matches when the value does not change.
				remoteDeliveryPanel.Visible = remoteDeliveryCheckBox.Checked;
			}
		}

		private void AddDomainAndUser(string domainName, String userName, String password)
		{
			try
			{
				// The existence check comes first so that a clash throws before anything is
				// inserted.
				CheckIfExistsOrIsMailbag(domainName);

				DomainsAndGroups.InsertDomain(serverSettings.ConnectionString, domainName,"_Default");
		
				UserRecord ur = new UserRecord();
				ur.UserName = userName;
				ur.DomainGroup = "_Default";
				ur.Password = password;
				// The user goes into the same "_Default" group the domain was just added to.
				Users.InsertUser(serverSettings.ConnectionString, serverSettings.UsersPath, ur, serverOptions);

				// For example, UsersPath "C:\Mail" with user "postmaster" gives
				// "C:\Mail\_Default\postmaster\Inbox\" before normalization.
				string mailBag = Galranex.MailServer.Utils.StringUtils.NormalizePath(serverSettings.UsersPath + "\\_Default\\" + userName + "\\Inbox\\");

				Mailboxes.CreateMailbox(serverSettings.ConnectionString, mailBag);

			}
			catch(Exception ex)
			{
				// The message is shown here, and the rethrow tells domainNextButton_Click not to
				// advance.
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				throw;
			}
		}


		private void CheckIfExistsOrIsMailbag(string domain)
		{
			string g = DomainsAndGroups.GetDomainGroupByDomainName(serverSettings.ConnectionString, domain);
			// A non-empty group name means the domain is already registered; an empty string means
			// it is free.
			if(g!="")
				throw new Exception("The domain name already exists in the group "+g);

			// A domain that resolves as a mailbag alias is also refused.
			string dom = Mailbags.GetDomainByAlias(serverSettings.ConnectionString, domain);

			if(dom!="")
				throw new Exception("The domain is listed as a mailbag");
		}

		private void dnsLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// /k keeps the console open, so the user can read the DNS servers listed by
				// ipconfig /all.
				System.Diagnostics.Process.Start("cmd.exe", "/k ipconfig /all");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void remoteDeliveryCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			remoteDeliveryPanel.Visible = remoteDeliveryCheckBox.Checked;
		}

		/// <summary>
		/// Succeeds if IPAddress.Parse accepts the string; any exception from parsing yields false.
		/// </summary>
		private bool ValidIpAddress(string str)
		{
			try
			{
				IPAddress ip = IPAddress.Parse(str);
				return true;
			}
			catch
			{
				return false;
			}
		}

		private bool ValidateDns(string dnsServers)
		{
			if (dnsServers=="")
			{
				MessageBox.Show("Please specify DNS Server", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			string[] servers = dnsServers.Split(',');
			if (servers.Length>3)
			{
				MessageBox.Show("You are allowed to specify up to three (3) DNS servers", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			foreach(string ip in servers)
			{
				if (!IpUtils.IpAddressOk(ip.Trim()))
				{
					MessageBox.Show("IP address "+ip.Trim()+"  appears to be invalid", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return false;
				}
			}
			return true;
		}

		private void deliveryNextButton_Click(object sender, System.EventArgs e)
		{			
			// DNS is validated only when remote delivery is on; otherwise the settings are saved
			// as they stand.
			if(remoteDeliveryCheckBox.Checked)
			{
				if (!ValidateDns(dnsServerTextBox.Text))
				{
					dnsServerTextBox.Focus();
				}
				else
				{
					// update the database
					SetDelivery(true, dnsServerTextBox.Text, bounceTextBox.Text);
					// The auth checkbox is loaded from the stored option only on this path, since
					// the other path skips the auth page.
					tabControl.SelectedIndex = 2; // auth page
					authCheckBox.Checked = serverOptions.EnableSmtpAuthentication;
				}
			}
			else
			{
				SetDelivery(false, dnsServerTextBox.Text, bounceTextBox.Text);
				tabControl.SelectedIndex = 3; // finish page
			}
		}

		private void SetDelivery(bool remoteDelivery, string dnsServer, string bouncesFrom)
		{
			// Values are read from the controls, including the local host box, and all four are
			// written in one Update.
			serverOptions.AllowRemoteDelivery = remoteDeliveryCheckBox.Checked;
			serverOptions.DnsServers = dnsServerTextBox.Text;
			serverOptions.BouncesFrom = bounceTextBox.Text;
			serverOptions.LocalHost = localHostTextBox.Text;
			serverOptions.Update(serverSettings.ConnectionString);
		}
		
		private void authNextButton_Click(object sender, System.EventArgs e)
		{
			// confirm if they do not want to use auth
			if(!authCheckBox.Checked)
			{
				// Answering No keeps the user on this page with nothing saved.
				if(MessageBox.Show("Are you sure you do not want to enable SMTP authentication?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question)==DialogResult.No)
					return;
			}
			SetSmtpAuthentication(authCheckBox.Checked);
			// The wizard advances even when saving failed, because SetSmtpAuthentication catches
			// and only reports its own errors.
			this.tabControl.SelectedIndex = 3;
		}

		private void SetSmtpAuthentication(bool onOff)
		{
			try
			{
				serverOptions.EnableSmtpAuthentication = onOff;
				serverOptions.Update(serverSettings.ConnectionString);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void doneLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The support page opens through the shell, normally in the default browser.
			System.Diagnostics.Process.Start("http://www.mailserver-support.example/rootpages/Support.aspx?PgmIndex=1");
		}

		private void finishButton_Click(object sender, System.EventArgs e)
		{
			// Closing is the only action here; every setting was already saved on earlier pages.
			this.Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerWizardForm));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.domainTabPage = new System.Windows.Forms.TabPage();
			this.domainNextButton = new System.Windows.Forms.Button();
			this.userPanel = new System.Windows.Forms.Panel();
			this.confirmPasswordTextBox = new System.Windows.Forms.TextBox();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.confirmPasswordLabel = new System.Windows.Forms.Label();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.userNameTextBox = new System.Windows.Forms.TextBox();
			this.userNameLabel = new System.Windows.Forms.Label();
			this.createUserLabel = new System.Windows.Forms.Label();
			this.domainNameTextBox = new System.Windows.Forms.TextBox();
			this.domainNameLabel = new System.Windows.Forms.Label();
			this.deliveryTabPage = new System.Windows.Forms.TabPage();
			this.deliveryNextButton = new System.Windows.Forms.Button();
			this.remoteDeliveryPanel = new System.Windows.Forms.Panel();
			this.localHostTextBox = new System.Windows.Forms.TextBox();
			this.localHostLabel = new System.Windows.Forms.Label();
			this.localHostExplanationLabel = new System.Windows.Forms.Label();
			this.bounceTextBox = new System.Windows.Forms.TextBox();
			this.bouncesLabel = new System.Windows.Forms.Label();
			this.bouncesExplanationLabel = new System.Windows.Forms.Label();
			this.dnsServerLabel = new System.Windows.Forms.Label();
			this.dnsServerTextBox = new System.Windows.Forms.TextBox();
			this.dnsLinkLabel = new System.Windows.Forms.LinkLabel();
			this.remoteDeliveryCheckBox = new System.Windows.Forms.CheckBox();
			this.authTabPage = new System.Windows.Forms.TabPage();
			this.authExplanationLabel1 = new System.Windows.Forms.Label();
			this.authCheckBox = new System.Windows.Forms.CheckBox();
			this.authExplanationLabel = new System.Windows.Forms.Label();
			this.authNextButton = new System.Windows.Forms.Button();
			this.finishTabPage = new System.Windows.Forms.TabPage();
			this.doneLinkLabel = new System.Windows.Forms.LinkLabel();
			this.finishButton = new System.Windows.Forms.Button();
			this.tabControl.SuspendLayout();
			this.domainTabPage.SuspendLayout();
			this.userPanel.SuspendLayout();
			this.deliveryTabPage.SuspendLayout();
			this.remoteDeliveryPanel.SuspendLayout();
			this.authTabPage.SuspendLayout();
			this.finishTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabControl.Controls.Add(this.domainTabPage);
			this.tabControl.Controls.Add(this.deliveryTabPage);
			this.tabControl.Controls.Add(this.authTabPage);
			this.tabControl.Controls.Add(this.finishTabPage);
			this.tabControl.Location = new System.Drawing.Point(4, 2);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(534, 381);
			this.tabControl.TabIndex = 0;
			// 
			// domainTabPage
			// 
			this.domainTabPage.BackColor = System.Drawing.SystemColors.Control;
			this.domainTabPage.Controls.Add(this.domainNextButton);
			this.domainTabPage.Controls.Add(this.userPanel);
			this.domainTabPage.Controls.Add(this.domainNameTextBox);
			this.domainTabPage.Controls.Add(this.domainNameLabel);
			this.domainTabPage.Location = new System.Drawing.Point(4, 4);
			this.domainTabPage.Name = "domainTabPage";
			this.domainTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.domainTabPage.Size = new System.Drawing.Size(526, 355);
			this.domainTabPage.TabIndex = 0;
			this.domainTabPage.Text = "Domain";
			// 
			// domainNextButton
			// 
			this.domainNextButton.Enabled = false;
			this.domainNextButton.Location = new System.Drawing.Point(428, 326);
			this.domainNextButton.Name = "domainNextButton";
			this.domainNextButton.Size = new System.Drawing.Size(75, 23);
			this.domainNextButton.TabIndex = 4;
			this.domainNextButton.Text = "Next >>";
			this.domainNextButton.UseVisualStyleBackColor = true;
			this.domainNextButton.Click += new System.EventHandler(this.domainNextButton_Click);
			// 
			// userPanel
			// 
			this.userPanel.Controls.Add(this.confirmPasswordTextBox);
			this.userPanel.Controls.Add(this.passwordTextBox);
			this.userPanel.Controls.Add(this.confirmPasswordLabel);
			this.userPanel.Controls.Add(this.passwordLabel);
			this.userPanel.Controls.Add(this.userNameTextBox);
			this.userPanel.Controls.Add(this.userNameLabel);
			this.userPanel.Controls.Add(this.createUserLabel);
			this.userPanel.Location = new System.Drawing.Point(18, 86);
			this.userPanel.Name = "userPanel";
			this.userPanel.Size = new System.Drawing.Size(476, 192);
			this.userPanel.TabIndex = 3;
			this.userPanel.Visible = false;
			// 
			// confirmPasswordTextBox
			// 
			this.confirmPasswordTextBox.Location = new System.Drawing.Point(138, 156);
			this.confirmPasswordTextBox.Name = "confirmPasswordTextBox";
			this.confirmPasswordTextBox.Size = new System.Drawing.Size(182, 20);
			this.confirmPasswordTextBox.TabIndex = 6;
			this.confirmPasswordTextBox.UseSystemPasswordChar = true;
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(138, 98);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.Size = new System.Drawing.Size(182, 20);
			this.passwordTextBox.TabIndex = 4;
			this.passwordTextBox.UseSystemPasswordChar = true;
			// 
			// confirmPasswordLabel
			// 
			this.confirmPasswordLabel.AutoSize = true;
			this.confirmPasswordLabel.Location = new System.Drawing.Point(9, 159);
			this.confirmPasswordLabel.Name = "confirmPasswordLabel";
			this.confirmPasswordLabel.Size = new System.Drawing.Size(94, 13);
			this.confirmPasswordLabel.TabIndex = 5;
			this.confirmPasswordLabel.Text = "Confirm Password:";
			// 
			// passwordLabel
			// 
			this.passwordLabel.AutoSize = true;
			this.passwordLabel.Location = new System.Drawing.Point(9, 101);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(56, 13);
			this.passwordLabel.TabIndex = 3;
			this.passwordLabel.Text = "Password:";
			// 
			// userNameTextBox
			// 
			this.userNameTextBox.Location = new System.Drawing.Point(138, 40);
			this.userNameTextBox.Name = "userNameTextBox";
			this.userNameTextBox.Size = new System.Drawing.Size(182, 20);
			this.userNameTextBox.TabIndex = 2;
			this.userNameTextBox.Text = "postmaster";
			// 
			// userNameLabel
			// 
			this.userNameLabel.AutoSize = true;
			this.userNameLabel.Location = new System.Drawing.Point(9, 43);
			this.userNameLabel.Name = "userNameLabel";
			this.userNameLabel.Size = new System.Drawing.Size(63, 13);
			this.userNameLabel.TabIndex = 1;
			this.userNameLabel.Text = "User Name:";
			// 
			// createUserLabel
			// 
			this.createUserLabel.AutoSize = true;
			this.createUserLabel.Location = new System.Drawing.Point(9, 14);
			this.createUserLabel.Name = "createUserLabel";
			this.createUserLabel.Size = new System.Drawing.Size(137, 13);
			this.createUserLabel.TabIndex = 0;
			this.createUserLabel.Text = "Creae a user on the domain";
			// 
			// domainNameTextBox
			// 
			this.domainNameTextBox.Location = new System.Drawing.Point(18, 41);
			this.domainNameTextBox.Name = "domainNameTextBox";
			this.domainNameTextBox.Size = new System.Drawing.Size(197, 20);
			this.domainNameTextBox.TabIndex = 1;
			this.domainNameTextBox.TextChanged += new System.EventHandler(this.domainNameTextBox_TextChanged);
			// 
			// domainNameLabel
			// 
			this.domainNameLabel.AutoSize = true;
			this.domainNameLabel.Location = new System.Drawing.Point(15, 16);
			this.domainNameLabel.Name = "domainNameLabel";
			this.domainNameLabel.Size = new System.Drawing.Size(323, 13);
			this.domainNameLabel.TabIndex = 0;
			this.domainNameLabel.Text = "Enter the domain name you will be receiving email using this server:";
			// 
			// deliveryTabPage
			// 
			this.deliveryTabPage.BackColor = System.Drawing.SystemColors.Control;
			this.deliveryTabPage.Controls.Add(this.deliveryNextButton);
			this.deliveryTabPage.Controls.Add(this.remoteDeliveryPanel);
			this.deliveryTabPage.Controls.Add(this.remoteDeliveryCheckBox);
			this.deliveryTabPage.Location = new System.Drawing.Point(4, 4);
			this.deliveryTabPage.Name = "deliveryTabPage";
			this.deliveryTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.deliveryTabPage.Size = new System.Drawing.Size(526, 355);
			this.deliveryTabPage.TabIndex = 1;
			this.deliveryTabPage.Text = "Delivery";
			// 
			// deliveryNextButton
			// 
			this.deliveryNextButton.Location = new System.Drawing.Point(428, 326);
			this.deliveryNextButton.Name = "deliveryNextButton";
			this.deliveryNextButton.Size = new System.Drawing.Size(75, 23);
			this.deliveryNextButton.TabIndex = 2;
			this.deliveryNextButton.Text = "Next >>";
			this.deliveryNextButton.UseVisualStyleBackColor = true;
			this.deliveryNextButton.Click += new System.EventHandler(this.deliveryNextButton_Click);
			// 
			// remoteDeliveryPanel
			// 
			this.remoteDeliveryPanel.Controls.Add(this.localHostTextBox);
			this.remoteDeliveryPanel.Controls.Add(this.localHostLabel);
			this.remoteDeliveryPanel.Controls.Add(this.localHostExplanationLabel);
			this.remoteDeliveryPanel.Controls.Add(this.bounceTextBox);
			this.remoteDeliveryPanel.Controls.Add(this.bouncesLabel);
			this.remoteDeliveryPanel.Controls.Add(this.bouncesExplanationLabel);
			this.remoteDeliveryPanel.Controls.Add(this.dnsServerLabel);
			this.remoteDeliveryPanel.Controls.Add(this.dnsServerTextBox);
			this.remoteDeliveryPanel.Controls.Add(this.dnsLinkLabel);
			this.remoteDeliveryPanel.Location = new System.Drawing.Point(14, 45);
			this.remoteDeliveryPanel.Name = "remoteDeliveryPanel";
			this.remoteDeliveryPanel.Size = new System.Drawing.Size(489, 275);
			this.remoteDeliveryPanel.TabIndex = 1;
			this.remoteDeliveryPanel.Visible = false;
			// 
			// localHostTextBox
			// 
			this.localHostTextBox.Location = new System.Drawing.Point(122, 234);
			this.localHostTextBox.Name = "localHostTextBox";
			this.localHostTextBox.Size = new System.Drawing.Size(170, 20);
			this.localHostTextBox.TabIndex = 8;
			// 
			// localHostLabel
			// 
			this.localHostLabel.AutoSize = true;
			this.localHostLabel.Location = new System.Drawing.Point(12, 237);
			this.localHostLabel.Name = "localHostLabel";
			this.localHostLabel.Size = new System.Drawing.Size(61, 13);
			this.localHostLabel.TabIndex = 7;
			this.localHostLabel.Text = "Local Host:";
			// 
			// localHostExplanationLabel
			// 
			this.localHostExplanationLabel.Location = new System.Drawing.Point(3, 176);
			this.localHostExplanationLabel.Name = "localHostExplanationLabel";
			this.localHostExplanationLabel.Size = new System.Drawing.Size(449, 55);
			this.localHostExplanationLabel.TabIndex = 6;
			this.localHostExplanationLabel.Text = resources.GetString("localHostExplanationLabel.Text");
			// 
			// bounceTextBox
			// 
			this.bounceTextBox.Location = new System.Drawing.Point(122, 138);
			this.bounceTextBox.Name = "bounceTextBox";
			this.bounceTextBox.Size = new System.Drawing.Size(170, 20);
			this.bounceTextBox.TabIndex = 5;
			// 
			// bouncesLabel
			// 
			this.bouncesLabel.AutoSize = true;
			this.bouncesLabel.Location = new System.Drawing.Point(12, 141);
			this.bouncesLabel.Name = "bouncesLabel";
			this.bouncesLabel.Size = new System.Drawing.Size(78, 13);
			this.bouncesLabel.TabIndex = 4;
			this.bouncesLabel.Text = "Bounces From:";
			// 
			// bouncesExplanationLabel
			// 
			this.bouncesExplanationLabel.Location = new System.Drawing.Point(3, 91);
			this.bouncesExplanationLabel.Name = "bouncesExplanationLabel";
			this.bouncesExplanationLabel.Size = new System.Drawing.Size(449, 44);
			this.bouncesExplanationLabel.TabIndex = 3;
			this.bouncesExplanationLabel.Text = "Sometimes emails can not be delivered.  In this case, your server will attempt to send notifications to original senders.  In the box below, enter email address these emails will originate from:";
			// 
			// dnsServerLabel
			// 
			this.dnsServerLabel.AutoSize = true;
			this.dnsServerLabel.Location = new System.Drawing.Point(12, 59);
			this.dnsServerLabel.Name = "dnsServerLabel";
			this.dnsServerLabel.Size = new System.Drawing.Size(78, 13);
			this.dnsServerLabel.TabIndex = 1;
			this.dnsServerLabel.Text = "DNS Server(s):";
			// 
			// dnsServerTextBox
			// 
			this.dnsServerTextBox.Location = new System.Drawing.Point(122, 56);
			this.dnsServerTextBox.MaxLength = 128;
			this.dnsServerTextBox.Name = "dnsServerTextBox";
			this.dnsServerTextBox.Size = new System.Drawing.Size(170, 20);
			this.dnsServerTextBox.TabIndex = 2;
			// 
			// dnsLinkLabel
			// 
			this.dnsLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(279, 4);
			this.dnsLinkLabel.LinkColor = System.Drawing.Color.Blue;
			this.dnsLinkLabel.Location = new System.Drawing.Point(6, 4);
			this.dnsLinkLabel.Name = "dnsLinkLabel";
			this.dnsLinkLabel.Size = new System.Drawing.Size(472, 49);
			this.dnsLinkLabel.TabIndex = 0;
			this.dnsLinkLabel.TabStop = true;
			this.dnsLinkLabel.Text = resources.GetString("dnsLinkLabel.Text");
			this.dnsLinkLabel.UseCompatibleTextRendering = true;
			this.dnsLinkLabel.VisitedLinkColor = System.Drawing.Color.Blue;
			this.dnsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.dnsLinkLabel_LinkClicked);
			// 
			// remoteDeliveryCheckBox
			// 
			this.remoteDeliveryCheckBox.AutoSize = true;
			this.remoteDeliveryCheckBox.Location = new System.Drawing.Point(15, 17);
			this.remoteDeliveryCheckBox.Name = "remoteDeliveryCheckBox";
			this.remoteDeliveryCheckBox.Size = new System.Drawing.Size(402, 17);
			this.remoteDeliveryCheckBox.TabIndex = 0;
			this.remoteDeliveryCheckBox.Text = "Users of this server will be sending mail to outside users (e.g. to hotmail.com etc)";
			this.remoteDeliveryCheckBox.UseVisualStyleBackColor = true;
			this.remoteDeliveryCheckBox.CheckedChanged += new System.EventHandler(this.remoteDeliveryCheckBox_CheckedChanged);
			// 
			// authTabPage
			// 
			this.authTabPage.BackColor = System.Drawing.SystemColors.Control;
			this.authTabPage.Controls.Add(this.authExplanationLabel1);
			this.authTabPage.Controls.Add(this.authCheckBox);
			this.authTabPage.Controls.Add(this.authExplanationLabel);
			this.authTabPage.Controls.Add(this.authNextButton);
			this.authTabPage.Location = new System.Drawing.Point(4, 4);
			this.authTabPage.Name = "authTabPage";
			this.authTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.authTabPage.Size = new System.Drawing.Size(526, 355);
			this.authTabPage.TabIndex = 2;
			this.authTabPage.Text = "Auth";
			// 
			// authExplanationLabel1
			// 
			this.authExplanationLabel1.Location = new System.Drawing.Point(15, 109);
			this.authExplanationLabel1.Name = "authExplanationLabel1";
			this.authExplanationLabel1.Size = new System.Drawing.Size(488, 54);
			this.authExplanationLabel1.TabIndex = 2;
			this.authExplanationLabel1.Text = resources.GetString("authExplanationLabel1.Text");
			// 
			// authCheckBox
			// 
			this.authCheckBox.AutoSize = true;
			this.authCheckBox.Location = new System.Drawing.Point(18, 69);
			this.authCheckBox.Name = "authCheckBox";
			this.authCheckBox.Size = new System.Drawing.Size(163, 17);
			this.authCheckBox.TabIndex = 1;
			this.authCheckBox.Text = "Enable SMTP Authentication";
			this.authCheckBox.UseVisualStyleBackColor = true;
			// 
			// authExplanationLabel
			// 
			this.authExplanationLabel.Location = new System.Drawing.Point(15, 12);
			this.authExplanationLabel.Name = "authExplanationLabel";
			this.authExplanationLabel.Size = new System.Drawing.Size(488, 54);
			this.authExplanationLabel.TabIndex = 0;
			this.authExplanationLabel.Text = resources.GetString("authExplanationLabel.Text");
			// 
			// authNextButton
			// 
			this.authNextButton.Location = new System.Drawing.Point(428, 326);
			this.authNextButton.Name = "authNextButton";
			this.authNextButton.Size = new System.Drawing.Size(75, 23);
			this.authNextButton.TabIndex = 3;
			this.authNextButton.Text = "Next >>";
			this.authNextButton.UseVisualStyleBackColor = true;
			this.authNextButton.Click += new System.EventHandler(this.authNextButton_Click);
			// 
			// finishTabPage
			// 
			this.finishTabPage.BackColor = System.Drawing.SystemColors.Control;
			this.finishTabPage.Controls.Add(this.doneLinkLabel);
			this.finishTabPage.Controls.Add(this.finishButton);
			this.finishTabPage.Location = new System.Drawing.Point(4, 4);
			this.finishTabPage.Name = "finishTabPage";
			this.finishTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.finishTabPage.Size = new System.Drawing.Size(526, 355);
			this.finishTabPage.TabIndex = 3;
			this.finishTabPage.Text = "Finish";
			// 
			// doneLinkLabel
			// 
			this.doneLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(113, 11);
			this.doneLinkLabel.LinkColor = System.Drawing.Color.Blue;
			this.doneLinkLabel.Location = new System.Drawing.Point(17, 13);
			this.doneLinkLabel.Name = "doneLinkLabel";
			this.doneLinkLabel.Size = new System.Drawing.Size(486, 49);
			this.doneLinkLabel.TabIndex = 0;
			this.doneLinkLabel.TabStop = true;
			this.doneLinkLabel.Text = "Now your server is can be used.  Please refer the help file, that comes with the server.  If you have questions, submit them from our support site.";
			this.doneLinkLabel.UseCompatibleTextRendering = true;
			this.doneLinkLabel.VisitedLinkColor = System.Drawing.Color.Blue;
			this.doneLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.doneLinkLabel_LinkClicked);
			// 
			// finishButton
			// 
			this.finishButton.Location = new System.Drawing.Point(428, 326);
			this.finishButton.Name = "finishButton";
			this.finishButton.Size = new System.Drawing.Size(75, 23);
			this.finishButton.TabIndex = 1;
			this.finishButton.Text = "Finish";
			this.finishButton.UseVisualStyleBackColor = true;
			this.finishButton.Click += new System.EventHandler(this.finishButton_Click);
			// 
			// ServerWizardForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(545, 375);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ServerWizardForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "GalraNex Mail Server .NET Settings Wizard";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.tabControl.ResumeLayout(false);
			this.domainTabPage.ResumeLayout(false);
			this.domainTabPage.PerformLayout();
			this.userPanel.ResumeLayout(false);
			this.userPanel.PerformLayout();
			this.deliveryTabPage.ResumeLayout(false);
			this.deliveryTabPage.PerformLayout();
			this.remoteDeliveryPanel.ResumeLayout(false);
			this.remoteDeliveryPanel.PerformLayout();
			this.authTabPage.ResumeLayout(false);
			this.authTabPage.PerformLayout();
			this.finishTabPage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
