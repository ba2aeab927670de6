/*
 * A dialog for creating or editing one distribution list record. The caller must call either
 * AddingNew or EditingExisting after construction. Each fills the domain group choices and then
 * binds a DistribListRecord, so the name, domain group, posting checkboxes and member text edit
 * that record directly. OK commits the edits and validates the name. It rejects a clash with an
 * existing user and, for a new record, with an existing list. It then inserts or updates the
 * record and closes. Any failure shows a message box and leaves the dialog open.
 */
using System;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.Internet;

namespace MailServerUi
{
	public class EditDistribListForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label listNameLabel;
		private System.Windows.Forms.TextBox listNameTextBox;
		private System.Windows.Forms.Label domainGroupLabel;
		private System.Windows.Forms.DomainUpDown domainGroupDomainUpDown;
		private System.Windows.Forms.Label examplesLabel;
		private System.Windows.Forms.TextBox membersTextBox;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.BindingSource distribListBindingSource;
		private System.Windows.Forms.CheckBox trustedOnlyCheckBox;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton sortByEmailButton;
		private System.Windows.Forms.CheckBox MembersOnlyCheckBox;

		/// <summary>
		/// Connection string passed to every data call the form makes.
		/// </summary>
		private string connString = "";
		/// <summary>
		/// Stays null until AddingNew or EditingExisting runs, and okButton_Click reads its RecNo,
		/// so one of them must be called before the user can press OK.
		/// </summary>
		private Galranex.MailServer.Data.DistribListRecord distribListRecord = null;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public EditDistribListForm(string connString)
		{
			// 
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.connString = connString;
		}
		
		/// <summary>
		/// Presets the domain group on the new record so the binding shows it in the up-down
		/// control.
		/// </summary>
		public void AddingNew(string domainGroup)
		{
			FillDefaults();
			distribListRecord = new DistribListRecord();
			distribListRecord.DomainGroup = domainGroup;
			distribListBindingSource.DataSource = distribListRecord;
		}
		
		/// <summary>
		/// The name box is disabled because the name and domain group are what located this record.
		/// </summary>
		public void EditingExisting(string listName, string domainGroup)
		{
			FillDefaults();
			distribListRecord = DistribLists.GetDistribListRecord(connString, listName, domainGroup);
			distribListBindingSource.DataSource = distribListRecord;
			this.listNameTextBox.Enabled = false;
		}

		/// <summary>
		/// Appends every domain group to the up-down items without clearing existing ones.
		/// </summary>
		private void FillDefaults()
		{
			System.Collections.Generic.List<string> domGroups = DomainsAndGroups.GetDomainGroups(this.connString);

			foreach(string domGroup in domGroups)
				this.domainGroupDomainUpDown.Items.Add(domGroup);
		}

		private void EditDistribListForm_Load(object sender, System.EventArgs e)
		{

		}

		private async void okButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Pushes pending control values into distribListRecord so that validation and
				// saving see what is on screen.
				distribListBindingSource.EndEdit();

				if (listNameTextBox.Text == "")
					throw new Exception("List name cannot be blank");

				if (listNameTextBox.Text.IndexOf('@') > -1)
					throw new Exception("List name cannot contain a '@' symbol");

				int userRecNo;
				// A result of -1 means no user has this name in the selected domain group.
				userRecNo = await Users.GetUserRecNoAsync(connString, listNameTextBox.Text, domainGroupDomainUpDown.Text);
				if (userRecNo != -1)
					throw new Exception("User with the same name as this list alrady exists");
		
				// Check to see if such list doesnt already exist
				int listRecNo;
				// The duplicate list check runs only for a new record (RecNo -1), since an
				// existing record's name box is disabled.
				if (distribListRecord.RecNo == -1)
				{
					listRecNo = DistribLists.GetDistribListRecNo(connString, listNameTextBox.Text, domainGroupDomainUpDown.Text);
					if (listRecNo != -1)
						throw new Exception("List with this name already exists");
				}
				
				if (distribListRecord.RecNo == -1)
					InsertRecord();
				else
					UpdateRecord();
				
				// Setting DialogResult closes the modal dialog; when an exception is thrown this
				// line is skipped and the form stays open.
				DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		
		private void UpdateRecord()
		{
			DistribLists.UpdateDistribList(connString, distribListRecord);
		}

		private void InsertRecord()
		{
			DistribLists.InsertDistribList(connString, distribListRecord);
		}

		private void helpButton_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelp(this, MailServerMainForm.HelpFileName, HelpNavigator.Topic, "DistribListSettings.htm");
		}

		private void sortByEmailButton_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to sort this list by email address", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// Commits bound edits before the member lines are reparsed.
				distribListBindingSource.EndEdit();
				EmailAddresses addrs = new EmailAddresses();

				foreach(string entry in this.membersTextBox.Lines)
				{
					try
					{
						// An entry that cannot be parsed throws, shows its own message, and is
						// left out of the sorted result.
						EmailAddress addr = new EmailAddress(entry);
						addrs.Add(addr);
					}
					catch
					{
						MessageBox.Show("Entry " + entry + " is invalid.  Will be removed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}

				addrs.SortByEmails();
				System.Text.StringBuilder newEntryList = new System.Text.StringBuilder();
				
				foreach(EmailAddress addr in addrs)
				{
					newEntryList.AppendLine(addr.ToString());
				}

				// Rewrites the box with one sorted address per line; the Members binding carries
				// this text to the record.
				this.membersTextBox.Text = newEntryList.ToString();
			}
		}
	#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditDistribListForm));
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.listNameLabel = new System.Windows.Forms.Label();
			this.listNameTextBox = new System.Windows.Forms.TextBox();
			this.distribListBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.domainGroupLabel = new System.Windows.Forms.Label();
			this.domainGroupDomainUpDown = new System.Windows.Forms.DomainUpDown();
			this.examplesLabel = new System.Windows.Forms.Label();
			this.membersTextBox = new System.Windows.Forms.TextBox();
			this.helpButton = new System.Windows.Forms.Button();
			this.trustedOnlyCheckBox = new System.Windows.Forms.CheckBox();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.sortByEmailButton = new System.Windows.Forms.ToolStripButton();
			this.MembersOnlyCheckBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.distribListBindingSource)).BeginInit();
			this.toolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(81, 384);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 9;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(162, 384);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 10;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// listNameLabel
			// 
			this.listNameLabel.AutoSize = true;
			this.listNameLabel.Location = new System.Drawing.Point(12, 9);
			this.listNameLabel.Name = "listNameLabel";
			this.listNameLabel.Size = new System.Drawing.Size(57, 13);
			this.listNameLabel.TabIndex = 0;
			this.listNameLabel.Text = "List Name:";
			// 
			// listNameTextBox
			// 
			this.listNameTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.distribListBindingSource, "ListName", true));
			this.listNameTextBox.Location = new System.Drawing.Point(99, 6);
			this.listNameTextBox.MaxLength = 64;
			this.listNameTextBox.Name = "listNameTextBox";
			this.listNameTextBox.Size = new System.Drawing.Size(219, 20);
			this.listNameTextBox.TabIndex = 1;
			// 
			// distribListBindingSource
			// 
			this.distribListBindingSource.DataSource = typeof(Galranex.MailServer.Interfaces.IDistribListRecord);
			// 
			// domainGroupLabel
			// 
			this.domainGroupLabel.AutoSize = true;
			this.domainGroupLabel.Location = new System.Drawing.Point(12, 34);
			this.domainGroupLabel.Name = "domainGroupLabel";
			this.domainGroupLabel.Size = new System.Drawing.Size(78, 13);
			this.domainGroupLabel.TabIndex = 2;
			this.domainGroupLabel.Text = "Domain Group:";
			// 
			// domainGroupDomainUpDown
			// 
			this.domainGroupDomainUpDown.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.distribListBindingSource, "DomainGroup", true));
			this.domainGroupDomainUpDown.Location = new System.Drawing.Point(99, 32);
			this.domainGroupDomainUpDown.Name = "domainGroupDomainUpDown";
			this.domainGroupDomainUpDown.Size = new System.Drawing.Size(219, 20);
			this.domainGroupDomainUpDown.TabIndex = 3;
			// 
			// examplesLabel
			// 
			this.examplesLabel.Location = new System.Drawing.Point(14, 95);
			this.examplesLabel.Name = "examplesLabel";
			this.examplesLabel.Size = new System.Drawing.Size(305, 36);
			this.examplesLabel.TabIndex = 6;
			this.examplesLabel.Text = "Members (One address per line, e.g. user@domain.com, or <user@domain.com>, \"John " +
    "Smith\" <john@domain.com>):";
			// 
			// membersTextBox
			// 
			this.membersTextBox.AcceptsReturn = true;
			this.membersTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.distribListBindingSource, "Members", true));
			this.membersTextBox.Location = new System.Drawing.Point(17, 159);
			this.membersTextBox.Multiline = true;
			this.membersTextBox.Name = "membersTextBox";
			this.membersTextBox.Size = new System.Drawing.Size(303, 219);
			this.membersTextBox.TabIndex = 8;
			// 
			// helpButton
			// 
			this.helpButton.Location = new System.Drawing.Point(243, 384);
			this.helpButton.Name = "helpButton";
			this.helpButton.Size = new System.Drawing.Size(75, 23);
			this.helpButton.TabIndex = 11;
			this.helpButton.Text = "Help";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// trustedOnlyCheckBox
			// 
			this.trustedOnlyCheckBox.AutoSize = true;
			this.trustedOnlyCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.distribListBindingSource, "TrustedOnly", true));
			this.trustedOnlyCheckBox.Location = new System.Drawing.Point(15, 58);
			this.trustedOnlyCheckBox.Name = "trustedOnlyCheckBox";
			this.trustedOnlyCheckBox.Size = new System.Drawing.Size(225, 17);
			this.trustedOnlyCheckBox.TabIndex = 4;
			this.trustedOnlyCheckBox.Text = "Only domain group administrators can post";
			this.trustedOnlyCheckBox.UseVisualStyleBackColor = true;
			// 
			// toolStrip
			// 
			this.toolStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sortByEmailButton});
			this.toolStrip.Location = new System.Drawing.Point(17, 131);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolStrip.Size = new System.Drawing.Size(83, 25);
			this.toolStrip.TabIndex = 7;
			this.toolStrip.Text = "toolStrip1";
			// 
			// sortByEmailButton
			// 
			this.sortByEmailButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.sortByEmailButton.Image = new System.Drawing.Bitmap(16, 16);
			this.sortByEmailButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.sortByEmailButton.Name = "sortByEmailButton";
			this.sortByEmailButton.Size = new System.Drawing.Size(80, 22);
			this.sortByEmailButton.Text = "Sort by Email";
			this.sortByEmailButton.Click += new System.EventHandler(this.sortByEmailButton_Click);
			// 
			// MembersOnlyCheckBox
			// 
			this.MembersOnlyCheckBox.AutoSize = true;
			this.MembersOnlyCheckBox.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.distribListBindingSource, "MembersOnly", true));
			this.MembersOnlyCheckBox.Location = new System.Drawing.Point(15, 77);
			this.MembersOnlyCheckBox.Name = "MembersOnlyCheckBox";
			this.MembersOnlyCheckBox.Size = new System.Drawing.Size(136, 17);
			this.MembersOnlyCheckBox.TabIndex = 5;
			this.MembersOnlyCheckBox.Text = "Only members can post";
			this.MembersOnlyCheckBox.UseVisualStyleBackColor = true;
			// 
			// EditDistribListForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(331, 419);
			this.Controls.Add(this.MembersOnlyCheckBox);
			this.Controls.Add(this.toolStrip);
			this.Controls.Add(this.trustedOnlyCheckBox);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.membersTextBox);
			this.Controls.Add(this.examplesLabel);
			this.Controls.Add(this.domainGroupDomainUpDown);
			this.Controls.Add(this.domainGroupLabel);
			this.Controls.Add(this.listNameTextBox);
			this.Controls.Add(this.listNameLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditDistribListForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Distribution List";
			this.Load += new System.EventHandler(this.EditDistribListForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.distribListBindingSource)).EndInit();
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
