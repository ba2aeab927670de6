/*
 * Edits the bounce-message settings in a dialog. On load it reads a BounceMessages object backed
 * by XML server settings, fills the General page's subject, charset and encoding fields, and
 * builds one tree node per message theme. Selecting a node switches the hidden tabs, and
 * currentIndex records which record's body is in the text box. That body is copied back into
 * BounceMessageRecords on every selection change and on OK, so an edit only reaches Save after one
 * of those steps.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;

namespace MailServerUi
{
	public partial class BouncedMessagesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView leftTreeView;
		private System.Windows.Forms.TabControl theTabControl;
		private System.Windows.Forms.TabPage generalTabPage;
		private System.Windows.Forms.Label generalTitleLabel;
		private System.Windows.Forms.TabPage editMessageTabPage;
		private System.Windows.Forms.Label editMessageTitleLabel;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.TextBox subjectTextBox;
		private System.Windows.Forms.Label subjectLabel;
		private System.Windows.Forms.ComboBox encodingComboBox;
		private System.Windows.Forms.Label encodingLabel;
		private System.Windows.Forms.TextBox charSetTextBox;
		private System.Windows.Forms.Label charSetLabel;
		private System.Windows.Forms.TextBox bodyTextBox;
		private System.Windows.Forms.Label warningSubjectLabel;
		private System.Windows.Forms.Label historyFollowsLabel;
		private System.Windows.Forms.TextBox warningSubjectTextBox;
		private System.Windows.Forms.TextBox historyFollowsTextBox;
		private System.Windows.Forms.Button macroButton;
		private System.Windows.Forms.ContextMenuStrip macrosMenu;
		private System.Windows.Forms.ToolStripMenuItem senderToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem recipientsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem hostToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem attemptsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem remainingAttemptsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
		private System.Windows.Forms.Button resetToDefaultButton;

		private Galranex.MailServer.Data.BounceMessages bounceMessages = null;
		private System.Windows.Forms.TextBox successSubjectTextBox;
		private System.Windows.Forms.Label label1;
		private IServerSettings serverSettings = new XmlServerSettings ( true );
		/// <summary>
		/// Index of the record whose body is in bodyTextBox, or -1 while the General page is shown
		/// and no body is pending.
		/// </summary>
		private int currentIndex = -1;

		public BouncedMessagesForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void BouncedMessagesForm_Load(object sender, System.EventArgs e)
		{
			// Clips the tab control to one page's rectangle, which hides the bottom-aligned tab
			// headers, so the tree view is the only way to change pages.
			theTabControl.Region = new Region ( new Rectangle ( generalTabPage.Left, generalTabPage.Top, generalTabPage.Width, generalTabPage.Height ));

			// On retire les marges
			foreach ( System.Windows.Forms.TabPage page in theTabControl.TabPages )
			{
				page.BorderStyle = BorderStyle.None;
				page.BackColor = SystemColors.Control;
			}

			// On constrhze DB Object
			bounceMessages = new BounceMessages(serverSettings);

			// On load
			bounceMessages.Load();
			
			// Must run after Load so that theme names can be read from the loaded object.
			UpdateNodes();

			subjectTextBox.Text = bounceMessages.Subject;			
			warningSubjectTextBox.Text = bounceMessages.WarningSubject;
			successSubjectTextBox.Text = bounceMessages.SuccessSubject;
			historyFollowsTextBox.Text = bounceMessages.HistoryFollows;
			charSetTextBox.Text = bounceMessages.CharSet;
			encodingComboBox.SelectedIndex = bounceMessages.Encoding;
		}

		private void UpdateNodes()
		{
			// Index 1 is the "Messages" node. Its designer-made children are dropped and rebuilt
			// from the theme enumeration.
			TreeNode node = leftTreeView.Nodes[1];
			node.Nodes.Clear();

			// Creates one node per theme value from AddressRejected up to, but not including,
			// integer 13.
			for ( BounceMessageTheme i = BounceMessageTheme.AddressRejected; (int) i < 13; i++ )
			{
				TreeNode newNode = new TreeNode ( bounceMessages.GetThemeNameByTheme ( i ) );
				// Tag holds the record index as an int. AfterSelect reads it through
				// Convert.ToInt32, which also accepts the designer's string tags.
				newNode.Tag = (int) i;
				node.Nodes.Add ( newNode );
			}
		}

		private void leftTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if ( e.Node != null )
			{
				// Sauvegarde de l'index courant
				if ( currentIndex != -1 )
				{
					// Stores the body being edited before a new node replaces the text box
					// contents, so switching nodes keeps the edit.
					bounceMessages.BounceMessageRecords [ currentIndex ].Body = bodyTextBox.Text;;
				}

				// Both "General" and the "Messages" parent have no Tag, so either one shows the
				// General page and clears currentIndex.
				if ( e.Node.Tag == null )
				{
					theTabControl.SelectedTab = generalTabPage;
					currentIndex = -1;
				}
				else
				{
					theTabControl.SelectedTab = editMessageTabPage;

					int index = Convert.ToInt32 ( e.Node.Tag );
					editMessageTitleLabel.Text = bounceMessages.GetThemeNameByIndex ( index );
					bodyTextBox.Text = bounceMessages.BounceMessageRecords [ index ].Body;
					currentIndex = index;
				}
			}
		}
		
		private void BouncedMessagesForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Draw line
			
			int x = theTabControl.Location.X;
			// With the designer values this gives 12 + 329 = 341, just below the tree view.
			int y = leftTreeView.Location.X + leftTreeView.Height;
			int width = theTabControl.Width;
			int space = 1;

			// A dark gray line with a white line one pixel below and to the right draws an etched
			// separator.
			e.Graphics.DrawLine ( Pens.DarkGray, new Point ( x, y ), new Point ( x + width, y ) );
			e.Graphics.DrawLine ( Pens.White, new Point ( x + space, y + space ), new Point ( x + width + space, y + space ) );
		}

		/// <summary>
		/// Commits the pending body, copies the General fields, saves, and then sets DialogResult,
		/// which closes the modal dialog.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e)
		{
			// Sauvegarde de l'index courant
			if ( currentIndex != -1 )
				bounceMessages.BounceMessageRecords [ currentIndex ].Body = bodyTextBox.Text;;

			bounceMessages.Subject = subjectTextBox.Text;
			bounceMessages.WarningSubject = warningSubjectTextBox.Text;
			bounceMessages.SuccessSubject = successSubjectTextBox.Text;		
			bounceMessages.HistoryFollows = historyFollowsTextBox.Text;
			bounceMessages.CharSet = charSetTextBox.Text;
			bounceMessages.Encoding = encodingComboBox.SelectedIndex ;

			// Sauvegarde
			bounceMessages.Save();

			DialogResult = DialogResult.OK;
		}

		private void macroButton_Click(object sender, System.EventArgs e)
		{
			// Opens the macro menu at the button's top-left corner.
			macrosMenu.Show ( macroButton, new Point ( 0, 0 ) );
		}

		private void InsertText ( string str )
		{
			// Replaces the current selection, or inserts at the caret when nothing is selected.
			bodyTextBox.SelectedText = str;
		}

		private void menuItemClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem item = (ToolStripMenuItem) sender;
			// Each macro item's Tag holds the placeholder text to insert, for example
			// "##sender##".
			InsertText ( item.Tag.ToString() );
		}

		private void resetToDefaultButton_Click(object sender, System.EventArgs e)
		{
			if ( MessageBox.Show ( "Do you want to reset the text to default?", "Reset to Default", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
			{
				// currentIndex is used as the theme. The new text only reaches the record when the
				// selection changes or OK is clicked.
				BounceMessageTheme theme = (BounceMessageTheme) currentIndex;
				bodyTextBox.Text = BounceMessages.GetDefaultText ( theme );
			}
		}

		private void helpButton_Click(object sender, System.EventArgs e)
		{
			// Opens the BouncedMessages.htm topic in the help file named by MailServerMainForm.
			Help.ShowHelp ( this, MailServerMainForm.HelpFileName, HelpNavigator.Topic, "BouncedMessages.htm" );
		}


	}
}
