/*
 * Shows a folder tree of one mailbox directory on disk, or of the shared folders, and lists the
 * messages of the selected folder as read from the database. The constructor fixes the root
 * directory, and on Load the tree is built recursively from its subdirectories. Each node is
 * tagged with its normalized path and labelled with its message count. Selecting a node refills
 * the message list, whose items carry each message's RecNo in Tag. View and Delete pass that
 * number, with the selected folder's path, to Mailboxes, and after a delete the node's count and
 * the list are read again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;

namespace MailServerUi
{
	// Browses the folders of a user's mailbox (or the shared folders) and their messages: view or delete a message
	public class MailboxesForm : Form
	{
		private SplitContainer splitContainer;
		private TreeView foldersTreeView;
		private ListView messagesListView;
		private Button viewButton, deleteButton, closeButton;
		/// <summary>
		/// Passed unchanged to every Mailboxes call, together with a folder path taken from a
		/// node's Tag.
		/// </summary>
		private readonly string connString;
		/// <summary>
		/// Normalized path of the tree's root directory; the root node itself gets no Tag, so
		/// selecting it never counts as selecting a folder.
		/// </summary>
		private readonly string rootFolder;
		private readonly string rootText;

		// A user's mailbox: usersPath/domainGroup/userName/
		public MailboxesForm(string connString, string usersPath, string userName, string domainGroup, string localHost)
		{
			this.connString = connString;
			// For example, usersPath "C:\Users", domainGroup "main" and userName "bob" give
			// "C:\Users/main/bob/" before NormalizePath.
			rootFolder = StringUtils.NormalizePath(usersPath + "/" + domainGroup + "/" + userName + "/", false);
			rootText = userName + " (" + domainGroup + ")";
			InitializeComponent();
			Text = "Mailbox of " + userName + ", domain group " + domainGroup + (string.IsNullOrEmpty(localHost) ? "" : " on " + localHost);
		}

		// The shared folders
		public MailboxesForm(string connString)
		{
			this.connString = connString;
			rootFolder = StringUtils.NormalizePath(new XmlServerSettings(false).SharedPath + "/", false);
			rootText = "Shared folders";
			InitializeComponent();
			Text = "Shared Folders";
		}

		private void InitializeComponent()
		{
			foldersTreeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
			messagesListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
			messagesListView.Columns.Add("From", 180);
			messagesListView.Columns.Add("Subject", 240);
			messagesListView.Columns.Add("Received", 120);
			messagesListView.Columns.Add("Size", 70, HorizontalAlignment.Right);
			messagesListView.Columns.Add("Flags", 60);
			splitContainer = new SplitContainer { Dock = DockStyle.Fill };
			splitContainer.Panel1.Controls.Add(foldersTreeView);
			splitContainer.Panel2.Controls.Add(messagesListView);
			viewButton = new Button { Text = "View", Size = new Size(75, 23) };
			deleteButton = new Button { Text = "Delete", Size = new Size(75, 23) };
			closeButton = new Button { Text = "Close", Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			foldersTreeView.AfterSelect += (s, e) => FillMessages();
			messagesListView.DoubleClick += viewButton_Click;
			viewButton.Click += viewButton_Click;
			deleteButton.Click += deleteButton_Click;
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34, Padding = new Padding(4) };
			buttons.Controls.AddRange(new Control[] { closeButton, deleteButton, viewButton });
			Controls.Add(splitContainer);
			Controls.Add(buttons);
			CancelButton = closeButton;
			ClientSize = new Size(900, 480);
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Load += MailboxesForm_Load;
		}

		private void MailboxesForm_Load(object sender, EventArgs e)
		{
			splitContainer.SplitterDistance = 220;
			TreeNode root = new TreeNode(rootText);
			foldersTreeView.Nodes.Add(root);
			try
			{
				// Checked first so the error names the missing folder; the root node stays in the
				// tree, empty.
				if (!Directory.Exists(rootFolder)) throw new Exception("Folder " + rootFolder + " does not exist");
				AddFolders(root, rootFolder);
				root.Expand();
				// Selecting the first child raises AfterSelect, which fills the message list; with
				// no subfolders nothing is selected and the list stays empty.
				if (root.Nodes.Count > 0) foldersTreeView.SelectedNode = root.Nodes[0];
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void AddFolders(TreeNode parent, string folder)
		{
			string[] dirs = Directory.GetDirectories(folder);
			// Ordinal, case-insensitive order, so "archive" comes before "Inbox" whatever the
			// casing.
			Array.Sort(dirs, StringComparer.OrdinalIgnoreCase);
			foreach (string dir in dirs)
			{
				string path = StringUtils.NormalizePath(dir + "/", false);
				// The label is the directory name plus its count, as in "Inbox (12)"; the Tag
				// keeps the normalized path with a trailing slash, which CurrentFolder returns.
				TreeNode node = new TreeNode(Path.GetFileName(dir) + " (" + Mailboxes.GetMessageCount(connString, path) + ")") { Tag = path };
				parent.Nodes.Add(node);
				// Depth-first recursion, so every subdirectory level becomes a nested node.
				AddFolders(node, path);
			}
		}

		/// <summary>
		/// Null when nothing is selected or when the root node, which has no Tag, is selected.
		/// </summary>
		private string CurrentFolder => foldersTreeView.SelectedNode == null ? null : foldersTreeView.SelectedNode.Tag as string;

		private void FillMessages()
		{
			// Cleared before the null check so that selecting the root, or a failed read, leaves
			// an empty list.
			messagesListView.Items.Clear();
			if (CurrentFolder == null) return;
			try
			{
				var items = new List<ImapItem>();
				Mailboxes.FillImapItems(connString, CurrentFolder, ref items);
				foreach (ImapItem item in items)
				{
					// The Tag holds the RecNo that View and Delete cast back to int.
					var lvi = new ListViewItem(MimeUtils.InlineDecode(GetHeader(item.Headers, "From"))) { Tag = item.RecNo };
					lvi.SubItems.Add(MimeUtils.InlineDecode(GetHeader(item.Headers, "Subject")));
					lvi.SubItems.Add(item.Received.ToString("g"));
					lvi.SubItems.Add(item.Size.ToString("N0"));
					// One letter per set flag in a fixed order: a seen, flagged message shows
					// "SF", a draft "T".
					lvi.SubItems.Add((item.Seen ? "S" : "") + (item.Answered ? "A" : "") + (item.Flagged ? "F" : "") + (item.Deleted ? "D" : "") + (item.Draft ? "T" : ""));
					messagesListView.Items.Add(lvi);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		// The unfolded value of a header field, "" when absent
		private static string GetHeader(string headers, string name)
		{
			// CRLF is turned into LF first so that one split on '\n' works for both line endings.
			string[] lines = (headers ?? "").Replace("\r\n", "\n").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				// Matches "name:" at the start of a line, ignoring case; the colon keeps "Subject"
				// from matching "Subject-X:", and the first matching line wins.
				if (!lines[i].StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)) continue;
				string value = lines[i].Substring(name.Length + 1).Trim();
				// Following lines that begin with a space or tab are folded in with one space:
				// "Subject: Hello" then "\tworld" gives "Hello world".
				for (int j = i + 1; j < lines.Length && lines[j].Length > 0 && (lines[j][0] == ' ' || lines[j][0] == '\t'); j++)
					value += " " + lines[j].Trim();
				return value;
			}
			return "";
		}

		private void viewButton_Click(object sender, EventArgs e)
		{
			if (messagesListView.SelectedItems.Count == 0 || CurrentFolder == null) return;
			try
			{
				// Only the first selected message is shown, even when several are selected.
				string text = Mailboxes.GetMessageBody(connString, CurrentFolder, (int)messagesListView.SelectedItems[0].Tag);
				// The delivery-history dialog serves here as a plain text viewer: only its title
				// and text are set.
				using (var form = new DeliveryHistoryForm())
				{
					form.Text = "Message";
					form.HistoryText = text;
					form.ShowDialog(this);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void deleteButton_Click(object sender, EventArgs e)
		{
			if (messagesListView.SelectedItems.Count == 0 || CurrentFolder == null) return;
			if (MessageBox.Show("Delete " + messagesListView.SelectedItems.Count + " message(s)?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			try
			{
				// Each selected message is deleted by its RecNo; an exception stops the loop and
				// leaves the remaining messages in place.
				foreach (ListViewItem item in messagesListView.SelectedItems)
					Mailboxes.DeleteMessage(connString, CurrentFolder, (int)item.Tag);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// The node label and list are rebuilt even after a failure, so they show what was
			// actually deleted; the label uses the same "name (count)" form as AddFolders.
			TreeNode node = foldersTreeView.SelectedNode;
			node.Text = Path.GetFileName(CurrentFolder.TrimEnd('/')) + " (" + Mailboxes.GetMessageCount(connString, CurrentFolder) + ")";
			FillMessages();
		}
	}
}
