/*
 * Displays a server log for a chosen date, time and protocol in a rich text box. It also lets the
 * user search the log, copy from it, and put a selected IP address into the banned or trusted
 * lists or lock it out. Showing the form, changing the date, pressing reload or changing the
 * protocol all lead to DisplayLog. DisplayLog reads the raw text through LogFileManager and hands
 * it to LoadLog. LoadLog filters the lines on a BackgroundWorker behind a WaitForm, then SetText
 * writes the result into txtLog. The loading flag holds back reloads raised while the controls are
 * being set up, until the form is first shown.
 */
namespace MailServerUi
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text;
	using System.Windows.Forms;
	using System.ServiceProcess;
	using Galranex.MailServer.Utils;
	using Galranex.MailServer.Interfaces;
	using Galranex.MailServer.Data;
	using Galranex.MailServer.Logging;

	/// <summary>
	/// Every IP action calls the server data layer directly through
	/// serverSettings.ConnectionString, and each one asks the user to confirm first.
	/// </summary>
	public class ViewLogForm : Form
	{
		public ViewLogForm(IServerOptions serverOptions, IServerSettings serverSettings)
		{
			this.InitializeComponent();

			this.serverOptions = serverOptions;
			this.serverSettings = serverSettings;
			// Index 0 is "SYS", the first item the designer adds. This fires SelectedIndexChanged,
			// but loading is still true, so no log is read before the form is shown.
			protocolComboBox.SelectedIndex = 0;
			this.useColorCodingCheckBox.Visible = false;
			// With a single combined log there is nothing to choose between, so the protocol
			// selector is hidden.
			if( !serverOptions.UseSeparateLogs )
			{
				useColorCodingCheckBox.Checked= false;
				protocolComboBox.Visible= false;
			}
			// The checkbox is two-way bound to this setting, so colour coding is off whenever the
			// form opens.
			Properties.Settings.Default.UseLogColorCoding= false;
		}

		#region LoadLog
		/// <summary>
		/// Keeps only the lines that start with "[" and, when filter is not empty, contain it
		/// ignoring case. The filtered text is passed to SetText once the worker finishes; errors
		/// thrown in DoWork arrive as e.Error and are shown in a message box.
		/// </summary>
		private void LoadLog( string filter, bool useColor, String dataToDisplay )
		{
			// setting up the background worker
			BackgroundWorker worker= new BackgroundWorker();
			worker.WorkerReportsProgress= true;

			// loading the data
			worker.DoWork += new DoWorkEventHandler(delegate( object sender, DoWorkEventArgs e )
			{
				// Both CRLF and bare LF endings are accepted. A trailing newline yields one extra
				// empty element, which still counts in total but fails the "[" test.
				String[] lines= dataToDisplay.Split( new string[] { "\r\n", "\n" }, StringSplitOptions.None );
				StringBuilder tb= new StringBuilder();
				// Each line is also uppercased before Contains, so "smtp" matches "[SMTP 12 ...".
				filter= filter.ToUpper();
				int i=0, total= lines.Length;
				foreach( String line in lines )
				{
					if( line.StartsWith( "[" ) &&
						( filter == "" || line.ToUpper().Contains( filter ) ) )
					{
						tb.AppendLine( line );
					}
					i++;
					worker.ReportProgress( (int) ( ( 100 * i ) / total ) );
				}
				e.Result= tb.ToString().Trim();
			} );

			// reporting progress
			worker.ProgressChanged +=
				new ProgressChangedEventHandler( delegate( object sender, ProgressChangedEventArgs e )
				{
					this.waitForm.Progress= e.ProgressPercentage;
				} );

			// displaying the data, closing the wait form
			worker.RunWorkerCompleted +=
				new RunWorkerCompletedEventHandler( delegate( object sender, RunWorkerCompletedEventArgs e )
				{
					// This handler and ProgressChanged are raised on the UI thread that called
					// RunWorkerAsync, so touching waitForm and txtLog here is allowed.
					if (this.waitForm != null)
					{
						this.waitForm.Close();
						this.waitForm.Dispose();
						this.waitForm= null;
					}
					if( e.Error != null )
					{
						MessageBox.Show( e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand );
					}
					else
					{
						SetText( e.Result.ToString(), useColor );
						this.statusLabel.Text= String.Format( "Displaying log for {0}",
							this.current.ToString( "MMMM dd yyyy" ) );
					}
				} );

			// setting up and displaying the dialog
			this.waitForm= new WaitForm( worker, this );
			this.waitForm.Status = "Loading the log...";
			this.waitForm.Show();
			worker.RunWorkerAsync();
		}
		#endregion

		/// <summary>
		/// Every path into the view comes through here; txtLog is cleared first because SetText
		/// only appends.
		/// </summary>
		private void DisplayLog()
		{
			try
			{
				txtLog.Clear();

				LogFileManager logManager=
					new LogFileManager(
					this.serverSettings.LogPath,
					this.serverOptions.HourlyLogs,
					this.serverOptions.UseSeparateLogs);
				// A null result is treated as no log existing for the chosen time and protocol.
				String dataToDisplay= logManager.GetLogText(current, protocolComboBox.Text );
				if (dataToDisplay != null)
				{
					dataToDisplay= dataToDisplay.Replace('\0', ' ');
					LoadLog(filterTextBox.Text, useColorCodingCheckBox.Checked, dataToDisplay );
				}
				else
				{
					statusLabel.Text= "Log for the selected date/time not found";
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				this.statusLabel.Text = exc.Message;
			}
		}

		/// <summary>
		/// Holds the rich edit event mask saved by LockTxtLog, so UnlockTxtLog can restore it; zero
		/// means nothing is saved.
		/// </summary>
		private IntPtr eventMask = IntPtr.Zero;
		private const int wm_setredraw = 0x000B;
		private const int wm_user = 0x400;
		/// <summary>
		/// em_geteventmask and em_seteventmask are the rich edit messages for reading and writing
		/// the control's event mask, offset from wm_user.
		/// </summary>
		private const int em_geteventmask = (wm_user + 59);
		private const int em_seteventmask = (wm_user + 69);

		/// <summary>
		/// Disables the toolbar, stops txtLog from repainting and saves its event mask;
		/// UnlockTxtLog undoes this.
		/// </summary>
		private void LockTxtLog()
		{
			this.topPanel.Enabled= false;
			Galranex.MailServer.Utils.WindowsUtils.SendMessage(
				this.txtLog.Handle, wm_setredraw, 0, IntPtr.Zero );
			this.eventMask= Galranex.MailServer.Utils.WindowsUtils.SendMessage(
				this.txtLog.Handle, em_geteventmask, 0, IntPtr.Zero );
		}

		private void UnlockTxtLog()
		{
			this.topPanel.Enabled= true;
			// Redraw is turned back on only when a mask was saved, and the mask is reset so a
			// second unlock does nothing.
			if( this.eventMask != IntPtr.Zero )
			{
				Galranex.MailServer.Utils.WindowsUtils.SendMessage(
					this.txtLog.Handle, em_seteventmask, 0, this.eventMask );
				Galranex.MailServer.Utils.WindowsUtils.SendMessage(
					txtLog.Handle, wm_setredraw, 1, IntPtr.Zero );
				this.eventMask= IntPtr.Zero;
			}
		}

		private void ViewLogForm_Shown(object sender, EventArgs e)
		{
			// From here on, control events may reload the log. The first view always shows the
			// current time, not the picker's value.
			this.loading = false;
			this.current = DateTime.Now;
			filterTextBox.Text= "";
			DisplayLog();
		}

		private void logDateTimePicker_ValueChanged(object sender, System.EventArgs e)
		{
			current = logDateTimePicker.Value;
			DisplayLog();
		}

		private void btnReload_Click(object sender, System.EventArgs e)
		{
			DisplayLog();
		}
		#region Color
		/// <summary>
		/// Reads the second space-separated token as a number, e.g. "[SMTP 42 connected" gives 42.
		/// It returns -1 when there are fewer than three tokens or the token is not an integer.
		/// </summary>
		private static int GetId(string str)
		{
			string[] tokens = str.Split(new char[] { ' ' });
			if (tokens.Length > 2)
			{
				try
				{
					return Convert.ToInt32(tokens[1]);
				}
				catch
				{
					return -1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Because Random is seeded with id, the same id always gives the same shifted colour, so
		/// lines of one session share a colour. Each channel moves by -100 to 99 and is clamped,
		/// e.g. blue's R of 0 with an offset of -30 stays 0.
		/// </summary>
		private static Color MakeProxyColor(Color color, int id)
		{
			int range = 100;

			Random random = new Random(id);

			int c1 = color.R + random.Next(-range, range);

			if (c1 > 255)
			{
				c1 = 255;
			}
			if (c1 < 0)
			{
				c1 = 0;
			}

			int c2 = color.G + random.Next(-range, range);
			if (c2 > 255)
			{
				c2 = 255;
			}
			if (c2 < 0)
			{
				c2 = 0;
			}

			int c3 = color.B + random.Next(-range, range);
			if (c3 > 255)
			{
				c3 = 255;
			}
			if (c3 < 0)
			{
				c3 = 0;
			}

			return Color.FromArgb(c1, c2, c3);
		}

		/// <summary>
		/// Lines with no numeric id are black. Any line containing "error" is red whatever its tag.
		/// Otherwise the first five characters choose a base colour, blue or green, varied by id;
		/// an unknown tag is black.
		/// </summary>
		public static Color GetColor(string str)
		{
			int id = GetId(str);

			if (id == -1)
				return Color.Black;

			if (str.ToLower().Contains("error"))
				return Color.Red;

			string tag = "";
			if (str.Length > 5)
				tag = str.Substring(0, 5);

			switch (tag)
			{
				case "[SMTP":
				case "[SMT2":
				case "[VRFY":
				case "[MBMX":
					return MakeProxyColor(Color.Blue, id);
				case "[POP3":
				case "[IMAP":
					return MakeProxyColor(Color.Blue, id);
				case "[DLVR":
				case "[LDLV":
					return MakeProxyColor(Color.Green, id);
			}
			return Color.Black;
		}

		/// <summary>
		/// In colour mode each line is appended separately so SelectionColor can apply per line,
		/// then the caret moves to the end to scroll there.
		/// </summary>
		private void SetText(string str, bool useColor)
		{
			if (useColor)
			{
				string[] tokens =
					str.Split( new string[] { "\r\n" }, StringSplitOptions.None );
				foreach (string line in tokens)
				{
					AppendText(line);
				}
				txtLog.SelectionStart= txtLog.TextLength;
				txtLog.ScrollToCaret();
			}
			else
			{
				// Without colour the whole text goes in one append.
				txtLog.AppendText( str + "\r\n" );
			}
		}

		private void AppendText(string line)
		{
			txtLog.SelectionColor = GetColor(line);
			txtLog.AppendText(line + "\r\n");
		}
		#endregion

		/// <summary>
		/// The checkbox is hidden in the constructor, so this runs only through code or the
		/// settings binding.
		/// </summary>
		private void useColorCodingCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (!loading)
			{
				this.DisplayLog();
			}
		}

		/// <summary>
		/// F3 repeats the last search and Ctrl+F opens the find dialog, as the find button does.
		/// </summary>
		private void txtLog_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if( e.KeyCode == Keys.F3 )
			{
				FindNext();
			}
			else if( e.Control &&
				e.KeyCode == Keys.F )
			{
				this.findButton_Click( this, EventArgs.Empty );
			}
		}

		private void findButton_Click(object sender, EventArgs e)
		{
			bool proceed= false;
			FindDialog dlg= new FindDialog();
			try
			{
				// The search term is kept in application settings, so it survives between sessions
				// and is shared with FindNext.
				dlg.LastSearch = Properties.Settings.Default.LastSearch;
				if( dlg.ShowDialog() == DialogResult.OK )
				{
					Properties.Settings.Default.LastSearch = dlg.LastSearch;
					Properties.Settings.Default.Save();
					proceed = true;
				}
			}
			finally
			{
				dlg.Dispose();
			}

			if( proceed )
			{
				txtLog.Focus();
				FindNext();
			}
		}

		/// <summary>
		/// Searches forward from one past the caret, so repeated calls step past the current match.
		/// When the caret is at the end, the search restarts at 0; if nothing is found, only a
		/// message is shown.
		/// </summary>
		private void FindNext()
		{
			String str= Properties.Settings.Default.LastSearch;
			if (str != "")
			{
				int currentPos = txtLog.SelectionStart + 1;
				if (currentPos > txtLog.TextLength)
				{
					currentPos = 0;
				}
				int foundPos = txtLog.Find(str, currentPos, RichTextBoxFinds.NoHighlight);
				if (foundPos > -1)
				{
					txtLog.SelectionStart = foundPos;
					txtLog.SelectionLength = str.Length;
				}
				else
				{
					MessageBox.Show("String not found", "Find", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
		}

		private void openLogFolderButton_Click(object sender, EventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start(this.serverSettings.LogPath);
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void protocolComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!loading)
			{
				// The filter is cleared so a filter meant for one protocol does not hide lines of
				// another.
				this.filterTextBox.Text = "";
				DisplayLog();
			}
		}

		private void copyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				string str = txtLog.SelectedText;
				if( str.Length == 0 )
				{
					// Throwing sends the empty-selection case through the same error box as a
					// clipboard failure.
					throw new Exception( "Please select text to copy to clipboard" );
				}
				Clipboard.SetText( txtLog.SelectedText );
				MessageBox.Show( "Selected text has been copied to clipboard",
					"Copy", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
			}
			catch( Exception x )
			{
				MessageBox.Show( x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand );
			}
		}

		/// <summary>
		/// The filter is set but not applied; it takes effect on the next reload.
		/// </summary>
		private void copyToFilterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				string str = txtLog.SelectedText;
				if (str.Length == 0)
				{
					throw new Exception("Please select text to copy to filter");
				}
				if (str.Length > 64)
				{
					throw new Exception("Filter text length cannot exceed 64 characters");
				}
				if (str.Contains("\r") || str.Contains("\n"))
				{
					throw new Exception("Filter cannot contain multiple lines");
				}
				this.filterTextBox.Text = str;
			}
			catch (Exception x)
			{
				MessageBox.Show(x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// Reports only whether IPAddress.Parse accepts the text, so IPv6 text passes as well.
		/// </summary>
		private bool ValidIpAddress( string ipAddress )
		{
			try
			{
				System.Net.IPAddress ip= System.Net.IPAddress.Parse( ipAddress );
				return true;
			}
			catch {}
			return false;
		}

		private void logTextMenu_Opening( object sender, CancelEventArgs e )
		{
			string str= txtLog.SelectedText;
			// The sub-items are only updated while the IP item is enabled. Each one then follows
			// its matching server option.
			this.iPAddressToolStripMenuItem.Enabled= ( str.Length < 32 ) && ( ValidIpAddress( str ) );
			if( this.iPAddressToolStripMenuItem.Enabled )
			{
				addToBannedHostsToolStripMenuItem.Enabled= this.serverOptions.EnableBannedAddresses;
				addToTrustedHostsToolStripMenuItem.Enabled= this.serverOptions.EnableTrustedAddresses;
				lockOutToolStripMenuItem.Enabled= this.serverOptions.EnableLockout;
			}
		}

		private void addToBannedHostsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				string str= txtLog.SelectedText.Trim();
				// Trimming lets a selection with stray spaces still parse; longer than 32
				// characters is rejected before parsing.
				if( ( str.Length > 32 ) || ( !ValidIpAddress( str ) ) )
				{
					throw new Exception( "Selected text is not a valid IP address" );
				}
				if( MessageBox.Show(
					String.Format( "IP address {0} will be added to banned hosts.\r\nProceed?", str ),
					"Please Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
				{
					this.AddToBannedHosts( str );
					MessageBox.Show(
						String.Format( "The address {0} has been added to banned hosts.\r\nService restart is required to take effect", str ),
						"Banned Host", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
				}
			}
			catch( Exception x )
			{
				MessageBox.Show( x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand );
			}
		}

		private void addToTrustedHostsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				string str= txtLog.SelectedText.Trim();
				if ((str.Length > 32) || (!ValidIpAddress(str)))
				{
					throw new Exception("Selected text is not a valid IP address");
				}
				if (MessageBox.Show(
					String.Format("IP address {0} will be added to trusted hosts.\r\nProceed?", str),
					"Please Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					this.AddToTrustedHosts(str);
					MessageBox.Show(
						String.Format("The address {0} has been added to trusted hosts.\r\nService restart is required to take effect", str),
						"Trusted Host", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
			catch (Exception x)
			{
				MessageBox.Show(x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void lockOutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				string str = txtLog.SelectedText.Trim();
				if ((str.Length > 32) || (!ValidIpAddress(str)))
				{
					throw new Exception("Selected text is not a valid IP address");
				}
				// LockoutPeriod is in minutes and is shown in both the question and the result.
				if (MessageBox.Show(
					String.Format("IP address {0} will be locked out for {1} minutes?\r\nProceed?", 
					  str, this.serverOptions.LockoutPeriod),
					"Please Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					this.LockOut(str);
					MessageBox.Show(
						String.Format("The address {0} has been locked out for {1} minutes", 
						  str, this.serverOptions.LockoutPeriod),
						"Lockout", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
			catch (Exception x)
			{
				MessageBox.Show(x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		#region Localization
		/// <summary>
		/// The duplicate check throws so the calling click handler shows a readable message instead
		/// of inserting a second row.
		/// </summary>
		private void AddToBannedHosts( string ipAddress )
		{
			IpFilters banned = new IpFilters(
				this.serverSettings.ConnectionString, "banned");
			if (banned.IsMatch(ipAddress))
			{
				throw new Exception("IP address " + ipAddress + " is already in the banned hosts database");
			}

			IpFilters.Insert(
				this.serverSettings.ConnectionString, ipAddress, "banned");
		}

		private void AddToTrustedHosts( string ipAddress )
		{
			IpFilters trusted = new IpFilters(
				this.serverSettings.ConnectionString, "trusted");
			if (trusted.IsMatch(ipAddress))
			{
				throw new Exception("IP address " + ipAddress + " is already in the trusted hosts database");
			}

			IpFilters.Insert(
				this.serverSettings.ConnectionString, ipAddress, "trusted");
		}

		private void LockOut( string ipAddress )
		{
			// The lockout ends LockoutPeriod minutes from now, e.g. 30 at 10:00 gives 10:30.
			AutoLockout.Lockout(this.serverSettings.ConnectionString,
				ipAddress, DateTime.Now.AddMinutes(this.serverOptions.LockoutPeriod));
		}
		#endregion

		#region Cleanup
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns the image list, tooltip and context menu created in
			// InitializeComponent.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel statusLabel;
		private readonly Galranex.MailServer.Interfaces.IServerOptions serverOptions;
		private readonly Galranex.MailServer.Interfaces.IServerSettings serverSettings;
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.DateTimePicker logDateTimePicker;
		private System.Windows.Forms.Button reloadButton;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Date and time of the log being shown; it is passed to GetLogText and shown in the status
		/// bar.
		/// </summary>
		private DateTime current = DateTime.Now;
		private System.Windows.Forms.ToolTip toolTip1;
		private RichTextBox txtLog;
		private WaitForm waitForm = null;
		private CheckBox useColorCodingCheckBox;
		private Button findButton;
		private Button openLogFolderButton;
		private ComboBox protocolComboBox;
		private TextBox filterTextBox;
		private Label label1;
		private ContextMenuStrip logTextMenu;
		private ToolStripMenuItem copyToolStripMenuItem;
		private ToolStripMenuItem copyToFilterToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem1;
		private ToolStripMenuItem reloadToolStripMenuItem;
		private ToolStripMenuItem blacklistIPAddressToolStripMenuItem;
		private ToolStripMenuItem iPAddressToolStripMenuItem;
		private ToolStripMenuItem addToBannedHostsToolStripMenuItem;
		private ToolStripMenuItem addToTrustedHostsToolStripMenuItem;
		private ToolStripMenuItem lockOutToolStripMenuItem;
		/// <summary>
		/// Stays true until the form is shown, so setup changes to the combo box and checkbox don't
		/// start a load.
		/// </summary>
		private bool loading = true;

		/// <summary>
		/// The protocol items are listed here in the order the constructor's index 0 relies on. The
		/// checkbox binding writes back to settings as soon as Checked changes.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ViewLogForm ) );
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.topPanel = new System.Windows.Forms.Panel();
			this.filterTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.protocolComboBox = new System.Windows.Forms.ComboBox();
			this.openLogFolderButton = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList( this.components );
			this.findButton = new System.Windows.Forms.Button();
			this.useColorCodingCheckBox = new System.Windows.Forms.CheckBox();
			this.logDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.reloadButton = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip( this.components );
			this.txtLog = new System.Windows.Forms.RichTextBox();
			this.logTextMenu = new System.Windows.Forms.ContextMenuStrip( this.components );
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copyToFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.blacklistIPAddressToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.reloadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.iPAddressToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addToBannedHostsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addToTrustedHostsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.lockOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.statusStrip1.SuspendLayout();
			this.topPanel.SuspendLayout();
			this.logTextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel} );
			this.statusStrip1.Location = new System.Drawing.Point( 0, 504 );
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size( 880, 22 );
			this.statusStrip1.TabIndex = 2;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// statusLabel
			// 
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size( 55, 17 );
			this.statusLabel.Text = "View Log";
			// 
			// topPanel
			// 
			this.topPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.topPanel.Controls.Add( this.filterTextBox );
			this.topPanel.Controls.Add( this.label1 );
			this.topPanel.Controls.Add( this.protocolComboBox );
			this.topPanel.Controls.Add( this.openLogFolderButton );
			this.topPanel.Controls.Add( this.findButton );
			this.topPanel.Controls.Add( this.useColorCodingCheckBox );
			this.topPanel.Controls.Add( this.logDateTimePicker );
			this.topPanel.Controls.Add( this.reloadButton );
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Location = new System.Drawing.Point( 0, 0 );
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size( 880, 31 );
			this.topPanel.TabIndex = 0;
			// 
			// filterTextBox
			// 
			this.filterTextBox.Location = new System.Drawing.Point( 338, 4 );
			this.filterTextBox.Name = "filterTextBox";
			this.filterTextBox.Size = new System.Drawing.Size( 158, 20 );
			this.filterTextBox.TabIndex = 8;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point( 299, 8 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 32, 13 );
			this.label1.TabIndex = 7;
			this.label1.Text = "Filter:";
			// 
			// protocolComboBox
			// 
			this.protocolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.protocolComboBox.FormattingEnabled = true;
			this.protocolComboBox.Items.AddRange( new object[] {
            "SYS",
            "SMTP",
            "IMAP",
            "POP3",
            "WEB",
            "DLVR"} );
			this.protocolComboBox.Location = new System.Drawing.Point( 151, 4 );
			this.protocolComboBox.Name = "protocolComboBox";
			this.protocolComboBox.Size = new System.Drawing.Size( 86, 21 );
			this.protocolComboBox.TabIndex = 1;
			this.protocolComboBox.SelectedIndexChanged += new System.EventHandler( this.protocolComboBox_SelectedIndexChanged );
			// 
			// openLogFolderButton
			// 
			this.openLogFolderButton.FlatAppearance.BorderSize = 0;
			this.openLogFolderButton.ImageIndex = 3;
			this.openLogFolderButton.ImageList = this.imageList1;
			this.openLogFolderButton.Location = new System.Drawing.Point( 245, 3 );
			this.openLogFolderButton.Name = "openLogFolderButton";
			this.openLogFolderButton.Size = new System.Drawing.Size( 23, 22 );
			this.openLogFolderButton.TabIndex = 2;
			this.openLogFolderButton.TabStop = false;
			this.toolTip1.SetToolTip( this.openLogFolderButton, "Open Log Folder" );
			this.openLogFolderButton.UseVisualStyleBackColor = true;
			this.openLogFolderButton.Click += new System.EventHandler( this.openLogFolderButton_Click );
			// 
			// imageList1
			// 
			this.imageList1.Images.AddRange( new System.Drawing.Image[] { new System.Drawing.Bitmap( 16, 16 ), new System.Drawing.Bitmap( 16, 16 ), new System.Drawing.Bitmap( 16, 16 ), new System.Drawing.Bitmap( 16, 16 ) } );
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList1.Images.SetKeyName( 0, "Refresh.bmp" );
			this.imageList1.Images.SetKeyName( 1, "EXIT.BMP" );
			this.imageList1.Images.SetKeyName( 2, "Find.bmp" );
			this.imageList1.Images.SetKeyName( 3, "OpenFolder.bmp" );
			// 
			// findButton
			// 
			this.findButton.ImageIndex = 2;
			this.findButton.ImageList = this.imageList1;
			this.findButton.Location = new System.Drawing.Point( 274, 3 );
			this.findButton.Name = "findButton";
			this.findButton.Size = new System.Drawing.Size( 23, 22 );
			this.findButton.TabIndex = 4;
			this.toolTip1.SetToolTip( this.findButton, "Find..." );
			this.findButton.UseVisualStyleBackColor = true;
			this.findButton.Click += new System.EventHandler( this.findButton_Click );
			// 
			// useColorCodingCheckBox
			// 
			this.useColorCodingCheckBox.AutoSize = true;
			this.useColorCodingCheckBox.Checked = global::MailServerUi.Properties.Settings.Default.UseLogColorCoding;
			this.useColorCodingCheckBox.DataBindings.Add( new System.Windows.Forms.Binding( "Checked", global::MailServerUi.Properties.Settings.Default, "UseLogColorCoding", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged ) );
			this.useColorCodingCheckBox.Location = new System.Drawing.Point( 554, 6 );
			this.useColorCodingCheckBox.Name = "useColorCodingCheckBox";
			this.useColorCodingCheckBox.Size = new System.Drawing.Size( 108, 17 );
			this.useColorCodingCheckBox.TabIndex = 5;
			this.useColorCodingCheckBox.Text = "Use Color Coding";
			this.useColorCodingCheckBox.UseVisualStyleBackColor = true;
			this.useColorCodingCheckBox.Visible = false;
			this.useColorCodingCheckBox.CheckedChanged += new System.EventHandler( this.useColorCodingCheckBox_CheckedChanged );
			// 
			// logDateTimePicker
			// 
			this.logDateTimePicker.CustomFormat = "MMM, dd yyyy HH:mm";
			this.logDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.logDateTimePicker.Location = new System.Drawing.Point( 3, 4 );
			this.logDateTimePicker.Margin = new System.Windows.Forms.Padding( 3, 1, 3, 3 );
			this.logDateTimePicker.Name = "logDateTimePicker";
			this.logDateTimePicker.Size = new System.Drawing.Size( 140, 20 );
			this.logDateTimePicker.TabIndex = 0;
			this.toolTip1.SetToolTip( this.logDateTimePicker, "Select the Date" );
			this.logDateTimePicker.ValueChanged += new System.EventHandler( this.logDateTimePicker_ValueChanged );
			// 
			// reloadButton
			// 
			this.reloadButton.FlatAppearance.BorderSize = 0;
			this.reloadButton.ImageIndex = 0;
			this.reloadButton.ImageList = this.imageList1;
			this.reloadButton.Location = new System.Drawing.Point( 502, 3 );
			this.reloadButton.Name = "reloadButton";
			this.reloadButton.Size = new System.Drawing.Size( 23, 22 );
			this.reloadButton.TabIndex = 3;
			this.reloadButton.TabStop = false;
			this.toolTip1.SetToolTip( this.reloadButton, "Reload" );
			this.reloadButton.UseVisualStyleBackColor = true;
			this.reloadButton.Click += new System.EventHandler( this.btnReload_Click );
			// 
			// txtLog
			// 
			this.txtLog.BackColor = System.Drawing.SystemColors.Window;
			this.txtLog.ContextMenuStrip = this.logTextMenu;
			this.txtLog.DetectUrls = false;
			this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtLog.Font = new System.Drawing.Font( "Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.txtLog.HideSelection = false;
			this.txtLog.Location = new System.Drawing.Point( 0, 31 );
			this.txtLog.Name = "txtLog";
			this.txtLog.ReadOnly = true;
			this.txtLog.Size = new System.Drawing.Size( 880, 473 );
			this.txtLog.TabIndex = 1;
			this.txtLog.Text = "";
			this.txtLog.WordWrap = false;
			this.txtLog.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler( this.txtLog_PreviewKeyDown );
			// 
			// logTextMenu
			// 
			this.logTextMenu.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.copyToFilterToolStripMenuItem,
            this.blacklistIPAddressToolStripMenuItem,
            this.toolStripMenuItem1,
            this.reloadToolStripMenuItem,
            this.iPAddressToolStripMenuItem} );
			this.logTextMenu.Name = "logTextMenu";
			this.logTextMenu.ShowImageMargin = false;
			this.logTextMenu.Size = new System.Drawing.Size( 220, 120 );
			this.logTextMenu.Opening += new System.ComponentModel.CancelEventHandler( this.logTextMenu_Opening );
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size( 219, 22 );
			this.copyToolStripMenuItem.Text = "Copy to Clipboard";
			this.copyToolStripMenuItem.Click += new System.EventHandler( this.copyToolStripMenuItem_Click );
			// 
			// copyToFilterToolStripMenuItem
			// 
			this.copyToFilterToolStripMenuItem.Name = "copyToFilterToolStripMenuItem";
			this.copyToFilterToolStripMenuItem.Size = new System.Drawing.Size( 219, 22 );
			this.copyToFilterToolStripMenuItem.Text = "Copy to Filter";
			this.copyToFilterToolStripMenuItem.Click += new System.EventHandler( this.copyToFilterToolStripMenuItem_Click );
			// 
			// blacklistIPAddressToolStripMenuItem
			// 
			this.blacklistIPAddressToolStripMenuItem.Name = "blacklistIPAddressToolStripMenuItem";
			this.blacklistIPAddressToolStripMenuItem.Size = new System.Drawing.Size( 219, 22 );
			this.blacklistIPAddressToolStripMenuItem.Text = "Add IP Address to Banned Hosts";
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size( 216, 6 );
			// 
			// reloadToolStripMenuItem
			// 
			this.reloadToolStripMenuItem.Name = "reloadToolStripMenuItem";
			this.reloadToolStripMenuItem.Size = new System.Drawing.Size( 219, 22 );
			this.reloadToolStripMenuItem.Text = "Reload";
			// 
			// iPAddressToolStripMenuItem
			// 
			this.iPAddressToolStripMenuItem.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.addToBannedHostsToolStripMenuItem,
            this.addToTrustedHostsToolStripMenuItem,
            this.lockOutToolStripMenuItem} );
			this.iPAddressToolStripMenuItem.Name = "iPAddressToolStripMenuItem";
			this.iPAddressToolStripMenuItem.Size = new System.Drawing.Size( 219, 22 );
			this.iPAddressToolStripMenuItem.Text = "IP Address";
			// 
			// addToBannedHostsToolStripMenuItem
			// 
			this.addToBannedHostsToolStripMenuItem.Name = "addToBannedHostsToolStripMenuItem";
			this.addToBannedHostsToolStripMenuItem.Size = new System.Drawing.Size( 186, 22 );
			this.addToBannedHostsToolStripMenuItem.Text = "Add to Banned Hosts";
			this.addToBannedHostsToolStripMenuItem.Click += new System.EventHandler( this.addToBannedHostsToolStripMenuItem_Click );
			// 
			// addToTrustedHostsToolStripMenuItem
			// 
			this.addToTrustedHostsToolStripMenuItem.Name = "addToTrustedHostsToolStripMenuItem";
			this.addToTrustedHostsToolStripMenuItem.Size = new System.Drawing.Size( 186, 22 );
			this.addToTrustedHostsToolStripMenuItem.Text = "Add to Trusted Hosts";
			this.addToTrustedHostsToolStripMenuItem.Click += new System.EventHandler( this.addToTrustedHostsToolStripMenuItem_Click );
			// 
			// lockOutToolStripMenuItem
			// 
			this.lockOutToolStripMenuItem.Name = "lockOutToolStripMenuItem";
			this.lockOutToolStripMenuItem.Size = new System.Drawing.Size( 186, 22 );
			this.lockOutToolStripMenuItem.Text = "Lock Out";
			this.lockOutToolStripMenuItem.Click += new System.EventHandler( this.lockOutToolStripMenuItem_Click );
			// 
			// ViewLogForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 880, 526 );
			this.Controls.Add( this.txtLog );
			this.Controls.Add( this.statusStrip1 );
			this.Controls.Add( this.topPanel );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "ViewLogForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "View Log";
			this.Shown += new System.EventHandler( this.ViewLogForm_Shown );
			this.statusStrip1.ResumeLayout( false );
			this.statusStrip1.PerformLayout();
			this.topPanel.ResumeLayout( false );
			this.topPanel.PerformLayout();
			this.logTextMenu.ResumeLayout( false );
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion
		#endregion
	}
}
