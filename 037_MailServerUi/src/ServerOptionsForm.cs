/*
 * Edits the mail server's options and smart-server settings in a dialog whose tree on the left
 * picks which tab page is shown. On load, both settings objects are created from the configured
 * connection string and bound to the controls. OK pushes pending edits into those objects, runs
 * the three page checks in order, and writes both objects back. Only then does the dialog close
 * with OK. A failure at any step shows its message and leaves the dialog open.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	public partial class ServerOptionsForm : System.Windows.Forms.Form
	{
		public ServerOptionsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Mailbag

		public bool IsMailbagOnly
		{
			set
			{
				// Setting false does nothing, so controls disabled by an earlier true stay
				// disabled.
				if(value)
				{
					foreach (Control control in this.smartServerTabPage.Controls)
					{
						// A control stays enabled only if its Tag is the string "1"; in the
						// designer, only the DNS-cache and database-cleanup boxes on the advanced
						// page carry it.
						control.Enabled = (control.Tag != null && control.Tag.ToString() == "1");
					}
					foreach (Control control in this.advancedTabPage.Controls)
					{
						control.Enabled = (control.Tag != null && control.Tag.ToString() == "1");
					}
				}
			}
		}

		#endregion

		#region Event Handlers

		private async void ServerOptionsForm_Load(object sender, System.EventArgs e)
		{
			// Clipping the tab control to one page's bounds hides its bottom tab strip, leaving
			// the tree as the only page switcher.
			this.theTabControl.Region
				= new System.Drawing.Region(
				new System.Drawing.Rectangle(
				this.generalTabPage.Left, this.generalTabPage.Top,
				this.generalTabPage.Width, this.generalTabPage.Height));

			foreach (TabPage tp in this.theTabControl.TabPages)
			{
				tp.BorderStyle = BorderStyle.None;
				tp.BackColor = System.Drawing.SystemColors.Control;
			}

			this.theTabControl.SelectedIndex = 0;

			//server options
			serverOptions = await SqlServerOptions.CreateAsync(serverSettings.ConnectionString);
			serverOptionsBindingSource.DataSource = serverOptions;

			//smart server
			smartServer = await SmartServer.CreateSmartServerAsync(serverSettings.ConnectionString);
			smartServerBindingSource.DataSource = smartServer;

			if(File.Exists(Path.Combine(this.serverSettings.ProgramPath, "pa.txt")))
			{
				leftTreeView.Nodes[3].Text = "OUT";
				leftTreeView.Nodes[5].Text = "IN";
			}

			// With pipes, the UDP link port has no use, so its label and box are hidden.
			if(serverSettings.UsePipes)
			{
				udpLinkLabel.Visible = false;
				udpLinkUpDown.Visible = false;
			}
		}
	
		private void ServerOptionsForm_Paint(object sender, PaintEventArgs e)
		{
			int left = this.theTabControl.Location.X;
			int top = this.leftTreeView.Location.X + this.leftTreeView.Height;
			int width = this.theTabControl.Width;
			int offset = 1;

			e.Graphics.DrawLine(Pens.DarkGray, left, top, left + width, top);
			e.Graphics.DrawLine(Pens.White, left + offset, top + offset, left + width + offset, top + offset);
		}

		private async void OkButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// EndEdit commits values still held in controls to the bound objects, so the saves
				// below write what the user typed.
				this.serverOptionsBindingSource.EndEdit();
				this.smartServerBindingSource.EndEdit();
				
				if(!this.GeneralOk()) return;
				if(!this.AdvancedOk()) return;
				if(!this.SmartServerOk()) return;

				//server options
				await this.serverOptions.UpdateAsync(this.serverSettings.ConnectionString);

				//smart server
				await smartServer.UpdateAsync();

				// Setting DialogResult is what closes the modal dialog; every early return above
				// keeps it open.
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#region Data Validation

		private bool SmartServerOk()
		{
			if(this.alwaysSmartServerCheckBox.Checked && this.hoverSmartServerCheckBox.Checked)
			{
				MessageBox.Show("\"Always Use...\" and \"Use Smart Server...\" boxes are mutually exclusive\r\n" +
					"and cannot be checked at the same time...", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// The host is needed whenever either routing mode is on; with both boxes off, an empty
			// host passes.
			if((this.alwaysSmartServerCheckBox.Checked || this.hoverSmartServerCheckBox.Checked) && this.hostTextBox.Text == "")
			{
				MessageBox.Show("Please specify the Smart Server address...",
					"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			if(this.hoverSmartServerCheckBox.Checked && this.smartServerDomainsTextBox.Text == "")
			{
				MessageBox.Show("Please specify domains names",
					"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			return true;
		}

		private bool AdvancedOk()
		{

			return true;
		}

		private bool GeneralOk()
		{
			if(!this.DateTimeFormatOk(this.logDateTimeFormatTextBox.Text))
			{
				this.logDateTimeFormatTextBox.Focus();		
				// Choosing Yes returns at once, so on that click the DNS list below is not
				// checked.
				if(MessageBox.Show("Invalid date/time format. Use Default?", "Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == System.Windows.Forms.DialogResult.Yes)
				{
					this.logDateTimeFormatTextBox.Text = "dd-MM-yyyy HH:mm:ss";
					return true;
				}
				else
					return false;
			}

			if(this.dnsServerTextBox.Text != "")
				return this.ValidateDns(this.dnsServerTextBox.Text);

			return true;
		}

		private bool ValidateDns(string dnsServers)
		{
			String[] servers = dnsServers.Split(new char[]{','});

			//server can specify up to five DNS servers

			if(servers.Length > 5)
			{
				MessageBox.Show("You are allowed to specify up to five DNS servers", "Error", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			foreach(string server in servers)
			{
				if(!IpUtils.IpAddressOk(server.Trim()))
				{
					MessageBox.Show("IP address " + server.Trim() + "  appears to be invalid", 
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}

			return true;
		}

		private bool DateTimeFormatOk(string dateTimeFormat)
		{
			try
			{
				//try using the format

				string str = DateTime.Now.ToString(dateTimeFormat);
				return (str != "");
			}
			catch
			{
				return false;
			}
		}


		#endregion

		private void leftTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			switch(e.Node.Name)
			{
				case "generalNode":
					this.theTabControl.SelectedTab = this.generalTabPage;
					this.helpTopic = "GeneralOptions.htm";
					break;
				
				case "advancedNode":
					this.theTabControl.SelectedTab = this.advancedTabPage;
					this.helpTopic = "AdvancedOptions.htm";
					break;

				case "smartServerNode":
					this.theTabControl.SelectedTab = this.smartServerTabPage;
					this.helpTopic = "Smart Server";
					break;
			}
		}

		private void helpButton_Click(object sender, System.EventArgs e)
		{
			try
			{
                if(this.helpTopic == "")
                    return;

                // Topics ending in .htm open a page directly; any other text, such as "Smart
                // Server", is looked up in the help file's keyword index.
                if(this.helpTopic.IndexOf(".htm") > (-1))
                    System.Windows.Forms.Help.ShowHelp(this, MailServerMainForm.HelpFileName, HelpNavigator.Topic, helpTopic);
                else
                    System.Windows.Forms.Help.ShowHelp(this, MailServerMainForm.HelpFileName, HelpNavigator.KeywordIndex, helpTopic);
			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.Message);
			}
		
		}

		#endregion
	}
}
