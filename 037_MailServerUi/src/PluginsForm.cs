/*
 * Edits the list of SMTP plugin entries in a grid bound to a BindingList, read from and written to
 * the XML file at xmlPath through PluginList. Load fills the list. Rows are added in the grid's
 * empty last row and removed with Remove. OK trims and validates every row, saves, and closes only
 * if saving succeeds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Galranex.Plugins;

namespace MailServerUi
{
	// Edits the SMTP plugins list (Plugins.xml through PluginList): assembly, type, description and the two switches per plugin
	public class PluginsForm : Form
	{
		private DataGridView pluginsGridView;
		private Label infoLabel;
		private Button removeButton, okButton, cancelButton;
		private readonly string xmlPath;
		/// <summary>
		/// The grid's DataSource, so cell edits and new rows go straight into these PluginItem
		/// objects.
		/// </summary>
		private readonly BindingList<PluginItem> items = new BindingList<PluginItem>();

		public PluginsForm(string xmlPath)
		{
			this.xmlPath = xmlPath;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			pluginsGridView = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = true, AllowUserToDeleteRows = true };
			pluginsGridView.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Assembly", DataPropertyName = "AssemblyName", Width = 130 });
			pluginsGridView.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Type", DataPropertyName = "TypeName", Width = 170 });
			pluginsGridView.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Description", DataPropertyName = "Description", Width = 170 });
			pluginsGridView.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Disabled", DataPropertyName = "Disabled", Width = 60 });
			pluginsGridView.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Not if trusted", DataPropertyName = "DoNotCallIfTrusted", Width = 80 });
			infoLabel = new Label { Dock = DockStyle.Top, Height = 22, Text = "Assembly: the plugin's .dll name (without .dll) in the program folder; Type: the full name of its ISmtpPlugin class." };
			removeButton = new Button { Text = "Remove", Size = new Size(75, 23) };
			okButton = new Button { Text = "OK", Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			removeButton.Click += removeButton_Click;
			okButton.Click += okButton_Click;
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34, Padding = new Padding(4) };
			buttons.Controls.AddRange(new Control[] { cancelButton, okButton, removeButton });
			Controls.Add(pluginsGridView);
			Controls.Add(infoLabel);
			Controls.Add(buttons);
			CancelButton = cancelButton;
			ClientSize = new Size(660, 300);
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "SMTP Plugins";
			Load += PluginsForm_Load;
		}

		private void PluginsForm_Load(object sender, EventArgs e)
		{
			try
			{
				var list = new PluginList();
				list.Load(xmlPath);
				foreach (PluginItem item in list) items.Add(item);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Cannot read " + xmlPath + ": " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// Bound even after a read error, so an empty or partial list can still be edited and
			// saved.
			pluginsGridView.DataSource = items;
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			// The current row can be the grid's new-row placeholder, whose DataBoundItem is not a
			// PluginItem.
			if (pluginsGridView.CurrentRow != null && pluginsGridView.CurrentRow.DataBoundItem is PluginItem)
				items.Remove((PluginItem)pluginsGridView.CurrentRow.DataBoundItem);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Commits the cell still being edited so its value is in items before they are
			// checked.
			pluginsGridView.EndEdit();
			var list = new PluginList();
			foreach (PluginItem item in items)
			{
				item.AssemblyName = (item.AssemblyName ?? "").Trim();
				item.TypeName = (item.TypeName ?? "").Trim();
				item.Description = (item.Description ?? "").Trim();
				// Rows with all three texts blank are dropped silently; the trimming above changes
				// the items themselves.
				if (item.AssemblyName == "" && item.TypeName == "" && item.Description == "") continue;
				if (item.AssemblyName == "" || item.TypeName == "")
				{
					// Any row with only one of the two names stops the save, and the dialog stays
					// open.
					MessageBox.Show("Every plugin needs an assembly and a type name", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				list.Add(item);
			}
			try
			{
				list.Save(xmlPath);
				// Reached only when Save did not throw, so the dialog closes with OK just after a
				// successful write.
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
