/*
 * A small dialog shown when a newer version exists: the user picks one action from a drop-down and
 * presses OK. The first choice opens the updates page in the default browser. The other choices
 * postpone or disable the next update check by writing a new date to the server settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	public class NewVersionsForm : Form
	{
		private IServerSettings serverSettings = new XmlServerSettings();
		private global::System.Windows.Forms.ComboBox actionsComboBox;
		private global::System.Windows.Forms.Button okButton;
		private IContainer components = null;

		public NewVersionsForm()
		{
			InitializeComponent();
		}

		private void NewVersionsForm_Load(object sender, EventArgs e)
		{
			// Preselects the first action so that OK acts on a valid choice.
			actionsComboBox.SelectedIndex = 0;
		}

		private void goButton_Click(object sender, EventArgs e)
		{
			try
			{
				ProcessAction();
				// The dialog closes with OK only when the action succeeds. On an exception it
				// shows the message and stays open.
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void ProcessAction()
		{
			// The indexes follow the order of the items added in InitializeComponent, so
			// reordering those strings changes what each choice does.
			switch (actionsComboBox.SelectedIndex)
			{
				case 0:
					Process.Start("http://www.mailvendor.example/rootpages/MailServerNet/UpgradeInfo/Default.aspx");
					break;
				case 1:
					serverSettings.CheckForNewVersionDateTime = DateTime.Now.AddDays(1);
					break;
				case 2:
					serverSettings.CheckForNewVersionDateTime = DateTime.Now.AddDays(7);
					break;
				case 3:
					serverSettings.CheckForNewVersionDateTime = DateTime.Now.AddMonths(1);
					break;
				case 4:
					// MaxValue pushes the next check beyond any reachable date, which turns
					// checking off.
					serverSettings.CheckForNewVersionDateTime = DateTime.MaxValue;
					break;
			}
		}
		private void InitializeComponent()
		{
			this.actionsComboBox = new global::System.Windows.Forms.ComboBox();
			this.okButton = new global::System.Windows.Forms.Button();

			this.SuspendLayout();
			this.actionsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.actionsComboBox.FormattingEnabled = true;
			this.actionsComboBox.Items.AddRange(new object[]
													{
														"Go to the Updates Web Page",
														"Remind me after 1 day",
														"Remind me after 1 week",
														"Remind me after 1 month",
														"Do not check for updates"
													});
			this.actionsComboBox.Location = new global::System.Drawing.Point(12, 12);
			this.actionsComboBox.Name = "actionsComboBox";
			this.actionsComboBox.Size = new global::System.Drawing.Size(191, 21);
			this.actionsComboBox.TabIndex = 0;
			this.okButton.Location = new global::System.Drawing.Point(215, 12);
			this.okButton.Name = "okButton";
			this.okButton.Size = new global::System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new global::System.EventHandler(this.goButton_Click);
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new global::System.Drawing.Size(305, 50);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.actionsComboBox);
			this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewVersionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Version is Available";
			this.Load += new global::System.EventHandler(this.NewVersionsForm_Load);
			this.ResumeLayout(false);
		}
		protected override void Dispose(bool disposing)
		{
			if ((disposing && (this.components != null)))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
