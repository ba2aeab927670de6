/*
 * Loads one domain group record by its record number into a table of labelled rows, lets the user
 * change it, and writes it back. The constructor only builds the controls. The Load handler reads
 * the record, fills the pick lists and copies each field into its control. The OK handler checks
 * the input, copies the controls back into the same record object and saves it. Both handlers
 * share the record and serverSettings fields, so OK depends on Load having found the record; when
 * loading fails, the OK button is disabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;

namespace MailServerUi
{
	// Edits one domain group (DomainGroups row): name, catch-all and broadcast accounts, limits, bind address,
	// bounces-from, local host, SMTP greeting and the per-group anti-spam switches (Inherited / Enabled / Disabled)
	public class EditDomainGroupForm : Form
	{
		private TableLayoutPanel table;
		private TextBox nameTextBox, broadcastTextBox, localHostTextBox, bouncesFromTextBox, greetingTextBox;
		private ComboBox catchAllComboBox, bindIpComboBox;
		private NumericUpDown quotaUpDown, maxUsersUpDown, maxDistribListsUpDown;
		private ComboBox textFiltersComboBox, attFiltersComboBox, clamComboBox, spfComboBox, greylistingComboBox,
			reversePtrComboBox, dnsblComboBox, addrVerificationComboBox, geoIpComboBox;
		private Button okButton, cancelButton;

		/// <summary>
		/// Settings are read when the form is created, and every database and rename call takes its
		/// connection string and users path from here.
		/// </summary>
		private readonly IServerSettings serverSettings = new XmlServerSettings(true);
		private readonly int recNo;
		/// <summary>
		/// Filled by the Load handler and edited in place by the OK handler; it stays null until
		/// the load succeeds.
		/// </summary>
		private DomainGroupRecord record;

		/// <summary>
		/// Lets the caller read the group's name after the dialog closes, including the new name
		/// after a rename.
		/// </summary>
		public string CurrentDomainGroup { get; private set; } = "";

		public EditDomainGroupForm(int recNo)
		{
			this.recNo = recNo;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			table = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(8) };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			nameTextBox = AddRow("Domain group name:", new TextBox());
			catchAllComboBox = AddRow("Catch-all account:", new ComboBox());
			broadcastTextBox = AddRow("Broadcast account:", new TextBox());
			quotaUpDown = AddRow("Quota (MB, 0 = unlimited):", new NumericUpDown { Maximum = int.MaxValue });
			maxUsersUpDown = AddRow("Max. users:", new NumericUpDown { Maximum = short.MaxValue });
			maxDistribListsUpDown = AddRow("Max. distribution lists:", new NumericUpDown { Maximum = short.MaxValue });
			bindIpComboBox = AddRow("Bind address:", new ComboBox());
			bouncesFromTextBox = AddRow("Bounces from:", new TextBox());
			localHostTextBox = AddRow("Local host:", new TextBox());
			greetingTextBox = AddRow("SMTP greeting:", new TextBox());
			textFiltersComboBox = AddRow("Global text filters:", SwitchBox());
			attFiltersComboBox = AddRow("Global attachment filters:", SwitchBox());
			clamComboBox = AddRow("ClamAV antivirus:", SwitchBox());
			spfComboBox = AddRow("SPF:", SwitchBox());
			greylistingComboBox = AddRow("Greylisting:", SwitchBox());
			reversePtrComboBox = AddRow("Reverse PTR:", SwitchBox());
			dnsblComboBox = AddRow("DNSBL:", SwitchBox());
			addrVerificationComboBox = AddRow("Address verification:", SwitchBox());
			geoIpComboBox = AddRow("IP geolocation:", SwitchBox());

			okButton = new Button { Text = "OK", Size = new Size(75, 23) };
			cancelButton = new Button { Text = "Cancel", Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
			okButton.Click += okButton_Click;
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36, Padding = new Padding(4) };
			buttons.Controls.AddRange(new Control[] { cancelButton, okButton });

			Controls.Add(table);
			Controls.Add(buttons);
			AcceptButton = okButton;
			CancelButton = cancelButton;
			ClientSize = new Size(480, 550);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Edit Domain Group";
			Load += EditDomainGroupForm_Load;
		}

		/// <summary>
		/// Puts the label in column 0 and the control in column 1 of the next free row, using
		/// RowCount as that row's index and then increasing it, so rows appear in call order; the
		/// control is returned so it can be stored in its field.
		/// </summary>
		private T AddRow<T>(string label, T control) where T : Control
		{
			control.Dock = DockStyle.Fill;
			table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
			table.Controls.Add(control, 1, table.RowCount);
			table.RowCount++;
			return control;
		}

		/// <summary>
		/// The three items are listed in stored value order, so a box's SelectedIndex is the stored
		/// switch value: 0 Inherited, 1 Enabled, 2 Disabled.
		/// </summary>
		private static ComboBox SwitchBox()
		{
			var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			box.Items.AddRange(new object[] { "Inherited", "Enabled", "Disabled" });
			return box;
		}

		/// <summary>
		/// A stored value outside 0..2 would make SelectedIndex throw, so it is shown as Inherited
		/// instead; for example 3 or -1 gives 0.
		/// </summary>
		private static int Switch(int value) => value >= 0 && value <= 2 ? value : 0;

		private void EditDomainGroupForm_Load(object sender, EventArgs e)
		{
			try
			{
				record = DomainsAndGroups.GetDomainGroupRecord(serverSettings.ConnectionString, recNo);
				if (record == null) throw new Exception("Domain group not found");
				CurrentDomainGroup = record.Name;
				Text = "Edit Domain Group " + record.Name;
				nameTextBox.Text = record.Name;
				// A blank first item lets the user clear the catch-all from the list.
				catchAllComboBox.Items.Add("");
				foreach (string user in Users.GetPrincipalUsers(serverSettings.ConnectionString, record.Name))
					catchAllComboBox.Items.Add(user);
				// The combo box is editable, so a stored account that is not among the listed
				// users still shows as text.
				catchAllComboBox.Text = record.CatchAllAccount;
				broadcastTextBox.Text = record.BroadcastAccount;
				// NumericUpDown.Value throws outside Minimum..Maximum, so a negative stored value
				// is shown as 0.
				quotaUpDown.Value = Math.Max(0, record.Quota);
				// Clamped to 0..short.MaxValue to match the control's Maximum; for example, 40000
				// shows as 32767.
				maxUsersUpDown.Value = Math.Min(Math.Max(0, record.MaxUsers), short.MaxValue);
				maxDistribListsUpDown.Value = Math.Min(Math.Max(0, record.MaxDistribLists), short.MaxValue);
				bindIpComboBox.Items.Add("Any Available");
				// An address can be listed by more than one interface, so each unicast address is
				// added only once, after the Any Available entry.
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
					foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
						if (!bindIpComboBox.Items.Contains(ua.Address.ToString()))
							bindIpComboBox.Items.Add(ua.Address.ToString());
				bindIpComboBox.Text = record.BindIp;
				bouncesFromTextBox.Text = record.BouncesFrom;
				localHostTextBox.Text = record.LocalHost;
				greetingTextBox.Text = record.SmtpGreeting;
				textFiltersComboBox.SelectedIndex = Switch(record.GlobalTextFilters);
				attFiltersComboBox.SelectedIndex = Switch(record.GlobalAttachmentFilters);
				clamComboBox.SelectedIndex = Switch(record.ClamAntivirus);
				spfComboBox.SelectedIndex = Switch(record.Spf);
				greylistingComboBox.SelectedIndex = Switch(record.Greylisting);
				reversePtrComboBox.SelectedIndex = Switch(record.ReversePtr);
				dnsblComboBox.SelectedIndex = Switch(record.Dnsbl);
				addrVerificationComboBox.SelectedIndex = Switch(record.AddressVerification);
				geoIpComboBox.SelectedIndex = Switch(record.GeoIp);
			}
			catch (Exception ex)
			{
				// Any load error disables OK, so an unread or missing record cannot be saved.
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				okButton.Enabled = false;
			}
		}

		private async void okButton_Click(object sender, EventArgs e)
		{
			try
			{
				string name = nameTextBox.Text.Trim();
				string catchAll = catchAllComboBox.Text.Trim();
				string bindIp = bindIpComboBox.Text.Trim();
				string bouncesFrom = bouncesFromTextBox.Text.Trim();
				if (name == "")
					throw new Exception("Domain group name cannot be blank");
				// The comparison ignores case, so changing only the letter case (say Sales to
				// SALES) gives false: there is no existence check and no rename call, and
				// record.Name keeps its old value.
				bool renamed = string.Compare(name, record.Name, true) != 0;
				if (renamed && DomainsAndGroups.DomainGroupExists(serverSettings.ConnectionString, name))
					throw new Exception("Domain group with this name already exists");
				// The catch-all must be a user of this group under its current name, because this
				// check runs before any rename.
				if (catchAll != "" && Users.GetUserRecNo(serverSettings.ConnectionString, catchAll, record.Name) == -1)
					throw new Exception("Catch-all account " + catchAll + " is not a user of this domain group");
				// A blank bind address is stored as Any Available, which is the one value exempt
				// from the local address check.
				if (bindIp == "") bindIp = "Any Available";
				if (string.Compare(bindIp, "Any Available", true) != 0 && !NetUtils.IpAddressBelongsToUs(bindIp))
					throw new Exception("Bind address " + bindIp + " is not an address of this computer");
				// Bounces from may be blank; otherwise it must pass the e-mail check.
				if (bouncesFrom != "" && !IpUtils.EmailIsValid(bouncesFrom))
					throw new Exception("Bounces from must be a valid e-mail address");

				// Controls are copied into the record only after every check has passed, so a
				// failed check leaves the record unchanged.
				record.CatchAllAccount = catchAll;
				record.BroadcastAccount = broadcastTextBox.Text.Trim();
				record.Quota = (int)quotaUpDown.Value;
				record.MaxUsers = (int)maxUsersUpDown.Value;
				record.MaxDistribLists = (int)maxDistribListsUpDown.Value;
				record.BindIp = bindIp;
				record.BouncesFrom = bouncesFrom;
				record.LocalHost = localHostTextBox.Text.Trim();
				// Unlike the other text fields, the greeting is stored untrimmed.
				record.SmtpGreeting = greetingTextBox.Text;
				// SelectedIndex is the switch value set up by SwitchBox; after a successful load
				// each of these drop-down lists has an item selected.
				record.GlobalTextFilters = textFiltersComboBox.SelectedIndex;
				record.GlobalAttachmentFilters = attFiltersComboBox.SelectedIndex;
				record.ClamAntivirus = clamComboBox.SelectedIndex;
				record.Spf = spfComboBox.SelectedIndex;
				record.Greylisting = greylistingComboBox.SelectedIndex;
				record.ReversePtr = reversePtrComboBox.SelectedIndex;
				record.Dnsbl = dnsblComboBox.SelectedIndex;
				record.AddressVerification = addrVerificationComboBox.SelectedIndex;
				record.GeoIp = geoIpComboBox.SelectedIndex;

				// The rename runs first, while the record still holds the old name; the record
				// then takes the new name so that the update that follows writes under it.
				if (renamed)
				{
					await DomainsAndGroups.RenameDomainGroupAsync(serverSettings.ConnectionString, serverSettings.UsersPath, record.Name, name);
					record.Name = name;
				}
				await DomainsAndGroups.UpdateDomainGroupRecordAsync(serverSettings.ConnectionString, record);
				CurrentDomainGroup = record.Name;
				// Setting DialogResult closes the dialog; on any error the dialog stays open with
				// its values so the user can correct them.
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
