namespace MailServerUi
{
	partial class BouncedMessagesForm
	{
		/// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
        private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Nettoyage des ressources utilisées.
		/// </summary>
		/// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur Windows Form

		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("General");
			System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Address Rejected");
			System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Fatal SMTP Error");
			System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Account Does Not Exist");
			System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Looping Error");
			System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Inactive Account");
			System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Mailbox is Full");
			System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Relay not Allowed");
			System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Server Plugin");
			System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Domain is Full");
			System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Not in Whitelist");
			System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("Rejected by Filter");
			System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("Rejected by Attachment Filter");
			System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("DNS Error");
			System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("Message is Too Old");
			System.Windows.Forms.TreeNode treeNode16 = new System.Windows.Forms.TreeNode("Too Many Attempts");
			System.Windows.Forms.TreeNode treeNode17 = new System.Windows.Forms.TreeNode("Fatal Relay Service Error");
			System.Windows.Forms.TreeNode treeNode18 = new System.Windows.Forms.TreeNode("Warning Message");
			System.Windows.Forms.TreeNode treeNode19 = new System.Windows.Forms.TreeNode("Messages", new System.Windows.Forms.TreeNode[] {
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7,
            treeNode8,
            treeNode9,
            treeNode10,
            treeNode11,
            treeNode12,
            treeNode13,
            treeNode14,
            treeNode15,
            treeNode16,
            treeNode17,
            treeNode18});
			this.leftTreeView = new System.Windows.Forms.TreeView();
			this.theTabControl = new System.Windows.Forms.TabControl();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.successSubjectTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.historyFollowsTextBox = new System.Windows.Forms.TextBox();
			this.historyFollowsLabel = new System.Windows.Forms.Label();
			this.warningSubjectTextBox = new System.Windows.Forms.TextBox();
			this.warningSubjectLabel = new System.Windows.Forms.Label();
			this.encodingComboBox = new System.Windows.Forms.ComboBox();
			this.encodingLabel = new System.Windows.Forms.Label();
			this.charSetTextBox = new System.Windows.Forms.TextBox();
			this.charSetLabel = new System.Windows.Forms.Label();
			this.subjectTextBox = new System.Windows.Forms.TextBox();
			this.subjectLabel = new System.Windows.Forms.Label();
			this.generalTitleLabel = new System.Windows.Forms.Label();
			this.editMessageTabPage = new System.Windows.Forms.TabPage();
			this.resetToDefaultButton = new System.Windows.Forms.Button();
			this.macroButton = new System.Windows.Forms.Button();
			this.bodyTextBox = new System.Windows.Forms.TextBox();
			this.macrosMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.senderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recipientsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.hostToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.attemptsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.remainingAttemptsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
			this.editMessageTitleLabel = new System.Windows.Forms.Label();
			this.helpButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.theTabControl.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.editMessageTabPage.SuspendLayout();
			this.macrosMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// leftTreeView
			// 
			this.leftTreeView.HideSelection = false;
			this.leftTreeView.Location = new System.Drawing.Point(12, 12);
			this.leftTreeView.Name = "leftTreeView";
			treeNode1.Name = "generalNode";
			treeNode1.Text = "General";
			treeNode2.Name = "addressRejectedNode";
			treeNode2.Tag = "0";
			treeNode2.Text = "Address Rejected";
			treeNode3.Name = "fatalSmtpErrorNode";
			treeNode3.Tag = "1";
			treeNode3.Text = "Fatal SMTP Error";
			treeNode4.Name = "accountDoesNotExistNode";
			treeNode4.Tag = "2";
			treeNode4.Text = "Account Does Not Exist";
			treeNode5.Name = "loopingErrorNode";
			treeNode5.Tag = "3";
			treeNode5.Text = "Looping Error";
			treeNode6.Name = "inactiveAccontError";
			treeNode6.Tag = "4";
			treeNode6.Text = "Inactive Account";
			treeNode7.Name = "mailboxIsFullNode";
			treeNode7.Tag = "5";
			treeNode7.Text = "Mailbox is Full";
			treeNode8.Name = "relayNotAllowedNode";
			treeNode8.Tag = "6";
			treeNode8.Text = "Relay not Allowed";
			treeNode9.Name = "serverPluginNode";
			treeNode9.Tag = "7";
			treeNode9.Text = "Server Plugin";
			treeNode10.Name = "domainIsFullNode";
			treeNode10.Tag = "8";
			treeNode10.Text = "Domain is Full";
			treeNode11.Name = "notInWhitelistNode";
			treeNode11.Tag = "9";
			treeNode11.Text = "Not in Whitelist";
			treeNode12.Name = "rejectedByFilterNode";
			treeNode12.Tag = "10";
			treeNode12.Text = "Rejected by Filter";
			treeNode13.Name = "rejectedByAttachmentFilterNode";
			treeNode13.Tag = "11";
			treeNode13.Text = "Rejected by Attachment Filter";
			treeNode14.Name = "dnsErrorNode";
			treeNode14.Tag = "12";
			treeNode14.Text = "DNS Error";
			treeNode15.Name = "messageIsTooOldNode";
			treeNode15.Tag = "13";
			treeNode15.Text = "Message is Too Old";
			treeNode16.Name = "tooManyAttemptsNode";
			treeNode16.Tag = "14";
			treeNode16.Text = "Too Many Attempts";
			treeNode17.Name = "fatalRelayServiceErrorNode";
			treeNode17.Tag = "15";
			treeNode17.Text = "Fatal Relay Service Error";
			treeNode18.Name = "warningMessageNode";
			treeNode18.Tag = "16";
			treeNode18.Text = "Warning Message";
			treeNode19.Name = "messagesNode";
			treeNode19.Text = "Messages";
			this.leftTreeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode19});
			this.leftTreeView.Size = new System.Drawing.Size(224, 329);
			this.leftTreeView.TabIndex = 1;
			this.leftTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.leftTreeView_AfterSelect);
			// 
			// theTabControl
			// 
            this.theTabControl.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.theTabControl.Controls.Add(this.generalTabPage);
			this.theTabControl.Controls.Add(this.editMessageTabPage);
			this.theTabControl.Location = new System.Drawing.Point(242, 12);
			this.theTabControl.Name = "theTabControl";
			this.theTabControl.SelectedIndex = 0;
			this.theTabControl.Size = new System.Drawing.Size(413, 344);
			this.theTabControl.TabIndex = 2;
			// 
			// generalTabPage
			// 
			this.generalTabPage.Controls.Add(this.successSubjectTextBox);
			this.generalTabPage.Controls.Add(this.label1);
			this.generalTabPage.Controls.Add(this.historyFollowsTextBox);
			this.generalTabPage.Controls.Add(this.historyFollowsLabel);
			this.generalTabPage.Controls.Add(this.warningSubjectTextBox);
			this.generalTabPage.Controls.Add(this.warningSubjectLabel);
			this.generalTabPage.Controls.Add(this.encodingComboBox);
			this.generalTabPage.Controls.Add(this.encodingLabel);
			this.generalTabPage.Controls.Add(this.charSetTextBox);
			this.generalTabPage.Controls.Add(this.charSetLabel);
			this.generalTabPage.Controls.Add(this.subjectTextBox);
			this.generalTabPage.Controls.Add(this.subjectLabel);
			this.generalTabPage.Controls.Add(this.generalTitleLabel);
			this.generalTabPage.Location = new System.Drawing.Point(4, 4);
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.generalTabPage.Size = new System.Drawing.Size(405, 318);
			this.generalTabPage.TabIndex = 0;
			this.generalTabPage.Text = "General";
			this.generalTabPage.UseVisualStyleBackColor = true;
			// 
			// successSubjectTextBox
			// 
			this.successSubjectTextBox.Location = new System.Drawing.Point(144, 89);
			this.successSubjectTextBox.Name = "successSubjectTextBox";
			this.successSubjectTextBox.Size = new System.Drawing.Size(255, 20);
			this.successSubjectTextBox.TabIndex = 12;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 92);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(113, 13);
			this.label1.TabIndex = 11;
			this.label1.Text = "Success Subject Line:";
			// 
			// historyFollowsTextBox
			// 
			this.historyFollowsTextBox.Location = new System.Drawing.Point(144, 115);
			this.historyFollowsTextBox.Name = "historyFollowsTextBox";
			this.historyFollowsTextBox.Size = new System.Drawing.Size(255, 20);
			this.historyFollowsTextBox.TabIndex = 6;
			// 
			// historyFollowsLabel
			// 
			this.historyFollowsLabel.AutoSize = true;
			this.historyFollowsLabel.Location = new System.Drawing.Point(6, 118);
			this.historyFollowsLabel.Name = "historyFollowsLabel";
			this.historyFollowsLabel.Size = new System.Drawing.Size(126, 13);
			this.historyFollowsLabel.TabIndex = 5;
			this.historyFollowsLabel.Text = "\"Delivery history follows\":";
			// 
			// warningSubjectTextBox
			// 
			this.warningSubjectTextBox.Location = new System.Drawing.Point(144, 63);
			this.warningSubjectTextBox.Name = "warningSubjectTextBox";
			this.warningSubjectTextBox.Size = new System.Drawing.Size(255, 20);
			this.warningSubjectTextBox.TabIndex = 4;
			// 
			// warningSubjectLabel
			// 
			this.warningSubjectLabel.AutoSize = true;
			this.warningSubjectLabel.Location = new System.Drawing.Point(6, 66);
			this.warningSubjectLabel.Name = "warningSubjectLabel";
			this.warningSubjectLabel.Size = new System.Drawing.Size(110, 13);
			this.warningSubjectLabel.TabIndex = 3;
			this.warningSubjectLabel.Text = "Warning subject Line:";
			// 
			// encodingComboBox
			// 
			this.encodingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.encodingComboBox.FormattingEnabled = true;
			this.encodingComboBox.Items.AddRange(new object[] {
            "7 bit (none)",
            "Quoted Printable",
            "Base64"});
			this.encodingComboBox.Location = new System.Drawing.Point(144, 167);
			this.encodingComboBox.Name = "encodingComboBox";
			this.encodingComboBox.Size = new System.Drawing.Size(121, 21);
			this.encodingComboBox.TabIndex = 10;
			// 
			// encodingLabel
			// 
			this.encodingLabel.AutoSize = true;
			this.encodingLabel.Location = new System.Drawing.Point(6, 170);
			this.encodingLabel.Name = "encodingLabel";
			this.encodingLabel.Size = new System.Drawing.Size(55, 13);
			this.encodingLabel.TabIndex = 9;
			this.encodingLabel.Text = "Encoding:";
			// 
			// charSetTextBox
			// 
			this.charSetTextBox.Location = new System.Drawing.Point(144, 141);
			this.charSetTextBox.Name = "charSetTextBox";
			this.charSetTextBox.Size = new System.Drawing.Size(124, 20);
			this.charSetTextBox.TabIndex = 8;
			// 
			// charSetLabel
			// 
			this.charSetLabel.AutoSize = true;
			this.charSetLabel.Location = new System.Drawing.Point(6, 144);
			this.charSetLabel.Name = "charSetLabel";
			this.charSetLabel.Size = new System.Drawing.Size(73, 13);
			this.charSetLabel.TabIndex = 7;
			this.charSetLabel.Text = "Character set:";
			// 
			// subjectTextBox
			// 
			this.subjectTextBox.Location = new System.Drawing.Point(144, 37);
			this.subjectTextBox.Name = "subjectTextBox";
			this.subjectTextBox.Size = new System.Drawing.Size(255, 20);
			this.subjectTextBox.TabIndex = 2;
			// 
			// subjectLabel
			// 
			this.subjectLabel.AutoSize = true;
			this.subjectLabel.Location = new System.Drawing.Point(6, 40);
			this.subjectLabel.Name = "subjectLabel";
			this.subjectLabel.Size = new System.Drawing.Size(65, 13);
			this.subjectLabel.TabIndex = 1;
			this.subjectLabel.Text = "Subject line:";
			// 
			// generalTitleLabel
			// 
			this.generalTitleLabel.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.generalTitleLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.generalTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.generalTitleLabel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.generalTitleLabel.Location = new System.Drawing.Point(3, 3);
			this.generalTitleLabel.Name = "generalTitleLabel";
			this.generalTitleLabel.Size = new System.Drawing.Size(399, 19);
			this.generalTitleLabel.TabIndex = 0;
			this.generalTitleLabel.Text = "General";
			this.generalTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// editMessageTabPage
			// 
			this.editMessageTabPage.Controls.Add(this.resetToDefaultButton);
			this.editMessageTabPage.Controls.Add(this.macroButton);
			this.editMessageTabPage.Controls.Add(this.bodyTextBox);
			this.editMessageTabPage.Controls.Add(this.editMessageTitleLabel);
			this.editMessageTabPage.Location = new System.Drawing.Point(4, 4);
			this.editMessageTabPage.Name = "editMessageTabPage";
			this.editMessageTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.editMessageTabPage.Size = new System.Drawing.Size(405, 318);
			this.editMessageTabPage.TabIndex = 7;
			this.editMessageTabPage.Text = "Edit Message";
			this.editMessageTabPage.UseVisualStyleBackColor = true;
			// 
			// resetToDefaultButton
			// 
			this.resetToDefaultButton.Location = new System.Drawing.Point(324, 289);
			this.resetToDefaultButton.Name = "resetToDefaultButton";
			this.resetToDefaultButton.Size = new System.Drawing.Size(75, 23);
			this.resetToDefaultButton.TabIndex = 5;
			this.resetToDefaultButton.Text = "Default";
			this.resetToDefaultButton.UseVisualStyleBackColor = true;
			this.resetToDefaultButton.Click += new System.EventHandler(this.resetToDefaultButton_Click);
			// 
			// macroButton
			// 
			this.macroButton.Location = new System.Drawing.Point(243, 289);
			this.macroButton.Name = "macroButton";
			this.macroButton.Size = new System.Drawing.Size(75, 23);
			this.macroButton.TabIndex = 4;
			this.macroButton.Text = "Macro";
			this.macroButton.UseVisualStyleBackColor = true;
			this.macroButton.Click += new System.EventHandler(this.macroButton_Click);
			// 
			// bodyTextBox
			// 
			this.bodyTextBox.ContextMenuStrip = this.macrosMenu;
			this.bodyTextBox.Location = new System.Drawing.Point(6, 25);
			this.bodyTextBox.Multiline = true;
			this.bodyTextBox.Name = "bodyTextBox";
			this.bodyTextBox.Size = new System.Drawing.Size(393, 260);
			this.bodyTextBox.TabIndex = 3;
			// 
			// macrosMenu
			// 
			this.macrosMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.senderToolStripMenuItem,
            this.recipientsToolStripMenuItem,
            this.hostToolStripMenuItem,
            this.attemptsToolStripMenuItem,
            this.remainingAttemptsToolStripMenuItem,
            this.toolStripMenuItem6});
			this.macrosMenu.Name = "macrosMenu";
			this.macrosMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.macrosMenu.ShowImageMargin = false;
			this.macrosMenu.Size = new System.Drawing.Size(159, 136);
			this.macrosMenu.Tag = "##attempts##";
			// 
			// senderToolStripMenuItem
			// 
			this.senderToolStripMenuItem.Name = "senderToolStripMenuItem";
			this.senderToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
			this.senderToolStripMenuItem.Tag = "##sender##";
			this.senderToolStripMenuItem.Text = "Sender";
			this.senderToolStripMenuItem.Click += new System.EventHandler(this.menuItemClick);
			// 
			// recipientsToolStripMenuItem
			// 
			this.recipientsToolStripMenuItem.Name = "recipientsToolStripMenuItem";
			this.recipientsToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
			this.recipientsToolStripMenuItem.Tag = "##recipients##";
			this.recipientsToolStripMenuItem.Text = "Recipient(s)";
			this.recipientsToolStripMenuItem.Click += new System.EventHandler(this.menuItemClick);
			// 
			// hostToolStripMenuItem
			// 
			this.hostToolStripMenuItem.Name = "hostToolStripMenuItem";
			this.hostToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
			this.hostToolStripMenuItem.Tag = "##host##";
			this.hostToolStripMenuItem.Text = "Host";
			this.hostToolStripMenuItem.Click += new System.EventHandler(this.menuItemClick);
			// 
			// attemptsToolStripMenuItem
			// 
			this.attemptsToolStripMenuItem.Name = "attemptsToolStripMenuItem";
			this.attemptsToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
			this.attemptsToolStripMenuItem.Tag = "##attempts##";
			this.attemptsToolStripMenuItem.Text = "Attempts";
			this.attemptsToolStripMenuItem.Click += new System.EventHandler(this.menuItemClick);
			// 
			// remainingAttemptsToolStripMenuItem
			// 
			this.remainingAttemptsToolStripMenuItem.Name = "remainingAttemptsToolStripMenuItem";
			this.remainingAttemptsToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
			this.remainingAttemptsToolStripMenuItem.Tag = "##rem-attempts##";
			this.remainingAttemptsToolStripMenuItem.Text = "Remaining Attempts";
			this.remainingAttemptsToolStripMenuItem.Click += new System.EventHandler(this.menuItemClick);
			// 
			// toolStripMenuItem6
			// 
			this.toolStripMenuItem6.Name = "toolStripMenuItem6";
			this.toolStripMenuItem6.Size = new System.Drawing.Size(158, 22);
			this.toolStripMenuItem6.Tag = "##moreinfo##";
			this.toolStripMenuItem6.Text = "More Info";
			this.toolStripMenuItem6.Click += new System.EventHandler(this.menuItemClick);
			// 
			// editMessageTitleLabel
			// 
			this.editMessageTitleLabel.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.editMessageTitleLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.editMessageTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.editMessageTitleLabel.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.editMessageTitleLabel.Location = new System.Drawing.Point(3, 3);
			this.editMessageTitleLabel.Name = "editMessageTitleLabel";
			this.editMessageTitleLabel.Size = new System.Drawing.Size(399, 19);
			this.editMessageTitleLabel.TabIndex = 2;
			this.editMessageTitleLabel.Text = "Message Theme";
			this.editMessageTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// helpButton
			// 
			this.helpButton.Location = new System.Drawing.Point(577, 352);
			this.helpButton.Name = "helpButton";
			this.helpButton.Size = new System.Drawing.Size(75, 23);
			this.helpButton.TabIndex = 10;
			this.helpButton.Text = "Help";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(496, 352);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 9;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(415, 352);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 8;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// BouncedMessagesForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(667, 387);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.theTabControl);
			this.Controls.Add(this.leftTreeView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BouncedMessagesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Bounced Messages";
			this.Load += new System.EventHandler(this.BouncedMessagesForm_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.BouncedMessagesForm_Paint);
			this.theTabControl.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.editMessageTabPage.ResumeLayout(false);
			this.editMessageTabPage.PerformLayout();
			this.macrosMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
