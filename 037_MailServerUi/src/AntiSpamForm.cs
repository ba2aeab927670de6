/*
 * Loads the server's anti-spam settings from its database into this form's controls and writes the
 * user's edits back. The allowed-only, trusted and banned IP lists, and the DNSBL, results-cache
 * and lockout lists, keep one record object per ListViewItem in its Tag. Each record's DataStatus
 * marks a pending change, and the row's font shows it. Each Update method gathers the Tags again
 * and, for the DNSBL, cache and lockout lists, deletes, inserts or saves each record by status on
 * one open connection. IsSql() chooses SqlConnection or SqliteConnection. The other settings are
 * bound through BindingSources, and each Update calls EndEdit before saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Galranex.MailServer.Data;
using Galranex.MailServer.AbuseIPDB;

namespace MailServerUi
{
    #region AntiSpamForm
	public partial class AntiSpamForm : Form
	{
        #region IP address list methods

        /// <summary>
        /// Maps a record's pending-change status to the font that shows it. Deleted gets strikeout,
        /// Added and Edited get bold, and any other status keeps the item's current font. Family
        /// and size come from the item, so a row in the list's default font keeps that face and
        /// only its style changes.
        /// </summary>
        private Font GetItemFont(DataStatus status, ListViewItem item)
        {
            switch (status)
            {
                case DataStatus.Deleted:
                    return new Font(item.Font.FontFamily, item.Font.Size, FontStyle.Strikeout);
                case DataStatus.Added:
                case DataStatus.Edited:
                    return new Font(item.Font.FontFamily, item.Font.Size, FontStyle.Bold);
                default:
                    return item.Font;
            }
        }

        /// <summary>
        /// Re-applies the status font after a record's Status has been changed in place, so the
        /// row's look follows the record.
        /// </summary>
        private void UpdateListViewItem(DataStatus status, ListViewItem item)
        {
            item.Font = GetItemFont(status, item);
        }

        /// <summary>
        /// The IPPair goes into Tag and the row shows only pair.Data, so Tag is the only link the
        /// Update methods have from a row back to its record.
        /// </summary>
        private ListViewItem MakeListViewItem(IPPair pair)
        {
            ListViewItem item = new ListViewItem(pair.Data);
            // The font is set after the item is built, so GetItemFont starts from the item's
            // default font.
            item.Font = GetItemFont(pair.Status, item);
            item.Tag = pair;
            return item;
        }

        private void FillListView(ListView listView, List<IPPair> list)
        {
            // Clearing first makes a reload replace the rows instead of appending to them. Rows
            // then follow the order of the list.
            listView.Items.Clear();
            foreach (IPPair pair in list)
                listView.Items.Add(MakeListViewItem(pair));
        }

        private async Task FillAllowedOnlyHostsDbAsync()
        {
            // The key string selects the stored list. The save in UpdateAllowedOnlyHostsDataAsync
            // must pass the same key.
            var list = await FillSimpleIpListAsync("allowedonly");
            FillListView(AOHListView, list);
        }

        private async Task UpdateAllowedOnlyHostsDataAsync()
        {
            var list = new List<IPPair>();
            // Every row's Tag is collected whatever its status, so unchanged, added, edited and
            // deleted records all reach the save. `as` yields null for a Tag of another type.
            foreach(ListViewItem item in AOHListView.Items)
                list.Add(item.Tag as IPPair);
            await UpdateSimpleIpListAsync(list, "allowedonly");
        }

        private async Task FillTrustedHostsDbAsync()
        {
            // Same load path as the allowed-only list, keyed "trusted" and shown in THListView.
            var list = await FillSimpleIpListAsync("trusted");
            FillListView(THListView, list);
        }

        private async Task UpdateTrustedHostsDataAsync()
        {
           List<IPPair> list = new List<IPPair>();
            // Collects every row's record, including those marked Deleted, for the "trusted" save.
            foreach (ListViewItem item in THListView.Items)
                list.Add(item.Tag as IPPair);
            await UpdateSimpleIpListAsync(list, "trusted");
        }

        private async Task FillBannedHostsDbAsync()
        {
            // Same load path keyed "banned" and shown in BHListView.
            var list = await FillSimpleIpListAsync("banned");
            FillListView(BHListView, list);
        }

        private async Task UpdateBannedHostsDataAsync()
        {
            List<IPPair> list = new List<IPPair>();
            // Collects every row's record, including those marked Deleted, for the "banned" save.
            foreach (ListViewItem item in BHListView.Items)
                list.Add(item.Tag as IPPair);
            await UpdateSimpleIpListAsync(list, "banned");
        }

        #endregion

        #region TextFilters methods

        private async Task FillTextFiltersDataAsync()
        {            
            // A fresh TextFilters is built on each load, so data from an earlier load is replaced
            // instead of merged.
            textFilters = new TextFilters();            
            await textFilters.LoadAsync(serverSettings.ConnectionString);
            // Controls bound to textFiltersBindingSource show the loaded filters from this point
            // on.
            textFiltersBindingSource.DataSource = textFilters;
        }

        private async Task UpdateTextFiltersDataAsync()
        {            
            // EndEdit pushes the value still being edited in a bound control into textFilters.
            // Without it, the last change typed may not be saved.
            textFiltersBindingSource.EndEdit();
            await textFilters.UpdateAsync(serverSettings.ConnectionString);
        }
        
        #endregion

        #region AttFilters methods

        private async Task FillAttFiltersDataAsync()
        {           
            attFilters = new AttFilters();            
            await attFilters.LoadAsync(serverSettings.ConnectionString);
            attFiltersBindingSource.DataSource = attFilters;
            // SelectedIndex is bound to Action, so the item's position in the combo box is the
            // stored value. For example, picking the third entry stores Action = 2.
            actionComboBox.DataBindings.Add("SelectedIndex", attFiltersBindingSource, "Action");
        }

        private async Task UpdateAttFiltersDataAsync()
        {           
            attFiltersBindingSource.EndEdit();
            await attFilters.UpdateAsync(serverSettings.ConnectionString);
        }

        #endregion

        #region SPF methods

        private void FillSpfData()
        {           
        }

        private void UpdateSpfData()
        {           
        }
        #endregion

        #region Greylisting methods

        private async Task FillGreylistingDataAsync()
        {           
            // The controls below are bound straight to glSettings, not to the binding source. Each
            // control property reads from and writes to the named settings property.
            glSettings = await Greylisting.GetSettingsAsync(serverSettings.ConnectionString);
            greylistingBindingSource.DataSource = glSettings;
            greylistingEnabledCheckBox.DataBindings.Add("Checked", glSettings, "Enabled");
            initialDelayNumericUpDown.DataBindings.Add("Value", glSettings, "InitialDelay");
            waitPeriodNumericUpDown.DataBindings.Add("Value", glSettings, "WaitPeriod");
            lifetimeNumericUpDown.DataBindings.Add("Value", glSettings, "Lifetime");
            variableIPCheckBox.DataBindings.Add("Checked", glSettings, "VariableIp");
            greylistingExceptionsTextBox.DataBindings.Add("Text", glSettings, "Exceptions");
        }

        private async Task UpdateGreylistingDataAsync()
        {            
            // EndEdit commits pending control edits first. The range check reads the NumericUpDown
            // values themselves. For example, InitialDelay 10 with WaitPeriod 5 throws before
            // anything is written, and the caller gets the exception.
            greylistingBindingSource.EndEdit();
            //	Make sure that Initial period (duration to block connection from the IP)
            //	is not longer than Wait period (how long should triplet be stored in database)
            if (initialDelayNumericUpDown.Value > waitPeriodNumericUpDown.Value)
                throw new Exception("Initial period cannot be lower than triplet lifetime");
            // Runs only once the delay check has passed.
            await Greylisting.UpdateSettingsAsync(serverSettings.ConnectionString, glSettings);
        }

        #endregion

        #region Dnsbl methods

        private ListViewItem MakeDnsblListViewItem(DnsblRecord dnsblRecord)
		{
			// The first column is the lookup domain. The second column shows the Enabled flag as
			// text.
			ListViewItem item = new ListViewItem(dnsblRecord.LookupDomain);
			item.SubItems.Add(dnsblRecord.Enabled ? "Enabled" : "Disabled");
			item.Font = GetItemFont(dnsblRecord.Status, item);
			item.Tag = dnsblRecord;
			return item;
		}

		private void FillDnsblListView(List<DnsblRecord> list)
		{
			// Clears the list before adding rows, so a reload replaces the earlier rows.
			DnsblListView.Items.Clear();
			foreach (DnsblRecord dnsblRecord in list)
				DnsblListView.Items.Add(MakeDnsblListViewItem(dnsblRecord));
		}

		private async Task FillDnsblDbAsync()
		{
			// Reads the DNSBL rows from the database, then shows them. Every row from the read is
			// shown.
			var list = await FillDnsblDataAsync();
			FillDnsblListView(list);
		}

		private async Task<List<DnsblRecord>> FillDnsblDataAsync()
		{
			List<DnsblRecord> list = new List<DnsblRecord>();
            
            DbConnection conn;
            
            // IsSql() picks the provider. Both branches use the same connection string, and the
            // code below relies only on the common DbConnection API.
            if (IsSql())
            {
                conn = new SqlConnection(serverSettings.ConnectionString);
            }
            else
            {
               conn = new SqliteConnection(serverSettings.ConnectionString);
            }            
            // OpenAsync runs before the try, so a failed open throws straight to the caller and
            // Close is not reached.
            await conn.OpenAsync();
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Rows are read in RecNo order, so the list shows DNSBL entries in their
                    // stored sequence.
                    cmd.CommandText = "SELECT RecNo,Enabled,LookupDomain,Answer,UseTxtRecords FROM Dnsbl ORDER BY RecNo";
                    DbDataReader reader = await cmd.ExecuteReaderAsync();
                    try
                    {
                        while (await reader.ReadAsync())
                        {
                            // Convert lets an integer column map to bool, so 1 becomes true and 0
                            // becomes false whichever provider returned it. A NULL in RecNo,
                            // Enabled or UseTxtRecords makes Convert throw and stops the whole
                            // load. A NULL text column becomes an empty string through ToString.
                            // Trim strips surrounding blanks.
                            list.Add(new DnsblRecord
                            {
                                RecNo = Convert.ToInt32(reader["RecNo"]),
                                Enabled = Convert.ToBoolean(reader["Enabled"]),
                                LookupDomain = reader["LookupDomain"].ToString().Trim(),
                                Answer = reader["Answer"].ToString().Trim(),
                                UseTxtRecords = Convert.ToBoolean(reader["UseTxtRecords"])
                            });
                        }
                    }
                    finally
                    {
                        // The reader is closed in its own finally, so it is released even when a
                        // read or a conversion fails, before the connection's finally runs.
                        reader.Close();
                    }
                }
                return list;
            }
            finally
            {
                conn.Close();
            }
		}
              
        /// <summary>
        /// Writes back every DNSBL row by its Status. Deleted rows are removed by RecNo, Added rows
        /// are inserted and Edited rows are saved. Any other status is skipped.
        /// </summary>
        private async Task UpdateDnsblDataAsync()
		{
			List<DnsblRecord> list = new List<DnsblRecord>();
			foreach (ListViewItem item in DnsblListView.Items)            
				list.Add(item.Tag as DnsblRecord);
            
            DbConnection conn;
            
            if (IsSql())
            {
                conn = new SqlConnection(serverSettings.ConnectionString);
            }
            else
            {
               conn = new SqliteConnection(serverSettings.ConnectionString);
            }            
            await conn.OpenAsync();
            try
            {
                // Each statement takes effect as it runs, with no transaction around the loop. An
                // exception midway leaves the earlier records written and skips the rest.
                foreach(DnsblRecord rec in list)
                {
                    if (rec.Status == DataStatus.Deleted)
                    {
                        await DeleteDnsblAsync(conn, rec.RecNo);
                    }
                    else if (rec.Status == DataStatus.Added)
                    {
                        await InsertDnsblAsync(conn, rec);
                    }
                    else if (rec.Status == DataStatus.Edited)
                    {
                        await SaveDnsblAsync(conn, rec);
                    }
                }
            }
            finally
            {
                conn.Close();
            }
		}

        #endregion

        #region AddrVerification methods

        private async Task FillAddressVerificationDataAsync()
		{			
			// Address verification is stored as a single record, which becomes the whole data
			// source.
			AddrVerificationRec rec = await AddrVerificationRec.GetRecordAsync(serverSettings.ConnectionString);
			addrVerificationBindingSource.DataSource = rec;
		}

		private async Task UpdateAddressVerificationDataAsync()
		{			
			addrVerificationBindingSource.EndEdit();

			// Current is the one record bound in FillAddressVerificationDataAsync, read back after
			// EndEdit has applied the control values to it.
			AddrVerificationRec rec = (AddrVerificationRec)addrVerificationBindingSource.Current;
			await AddrVerificationRec.UpdateRecordAsync(serverSettings.ConnectionString, rec);			
        }
        
        #endregion
        
        #region Cache methods

        private ListViewItem MakeCacheListViewItem(CacheRecord record)
		{
			ListViewItem item = new ListViewItem(record.Address);
			// CacheResultText turns the numeric Result into the text shown in the second column.
			item.SubItems.Add(CacheResultText(record.Result));
			// hh is the 12-hour hour and tt the AM/PM designator of the current culture, so a
			// 14:05 expiry shows as 02:05 PM. Unlike the other lists, no status font is applied to
			// these rows.
			item.SubItems.Add(record.Expires.ToString("dd MMM yyyy hh:mm:ss tt"));
			item.Tag = record;
			return item;
		}

		private void FillCacheListView(List<CacheRecord> list)
		{
			CacheListView.Items.Clear();
			foreach (CacheRecord record in list)
				CacheListView.Items.Add(MakeCacheListViewItem(record));
		}
        
        private async Task FillResultsCacheDbAsync()
		{
			// Reads the cached verification results, then shows them in CacheListView.
			var list = await FillResultsCacheDataAsync();
			FillCacheListView(list);
		}

		private async Task<List<CacheRecord>> FillResultsCacheDataAsync()
		{
			List<CacheRecord> list = new List<CacheRecord>();

			DbConnection conn;
            
            if (IsSql())
            {
                conn = new SqlConnection(serverSettings.ConnectionString);
            }
            else
            {
               conn = new SqliteConnection(serverSettings.ConnectionString);
            }            
            await conn.OpenAsync();
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Rows are ordered by Address, so the list is alphabetical by address, not by
                    // RecNo.
                    cmd.CommandText = "SELECT RecNo,Address,Expires,Result FROM AddressValidationCache ORDER BY Address";
                    DbDataReader reader = await cmd.ExecuteReaderAsync();
                    try
                    {
                        while (await reader.ReadAsync())
                        {
                            // Convert.ToDateTime parses Expires whether the provider returns a
                            // date value or text. A NULL in RecNo, Expires or Result throws and
                            // stops the load.
                            list.Add(new CacheRecord
                            {
                                RecNo = Convert.ToInt32(reader["RecNo"]),
                                Address = reader["Address"].ToString().Trim(),
                                Expires = Convert.ToDateTime(reader["Expires"]),
                                Result = Convert.ToInt32(reader["Result"])
                            });
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
                return list;
            }
            finally
            {
                conn.Close();
            }
		}
              
        /// <summary>
        /// Applies each cache row's pending change, using the same delete, insert and save pattern
        /// as the DNSBL update. Rows with any other status are left alone.
        /// </summary>
        private async Task UpdateResultsCacheDbAsync()
		{
			List<CacheRecord> list = new List<CacheRecord>();
			foreach (ListViewItem item in CacheListView.Items)
				list.Add(item.Tag as CacheRecord);

            DbConnection conn;
            
            if (IsSql())
            {
                conn = new SqlConnection(serverSettings.ConnectionString);
            }
            else
            {
               conn = new SqliteConnection(serverSettings.ConnectionString);
            }            
            await conn.OpenAsync();
            try
            {
                // No transaction wraps these writes, so a failure partway keeps the changes
                // already made.
                foreach(CacheRecord rec in list)
                {
                    if (rec.Status == DataStatus.Deleted)
                    {
                        await DeleteCacheRecordAsync(conn, rec.RecNo);
                    }
                    else if (rec.Status == DataStatus.Added)
                    {
                        await InsertCacheRecordAsync(conn, rec);
                    }
                    else if (rec.Status == DataStatus.Edited)
                    {
                        await SaveCacheRecordAsync(conn, rec);
                    }
                }
            }
            finally
            {
                conn.Close();
            }
		}
        
        #endregion

        #region Lockout methods

        private ListViewItem MakeLockoutListViewItem(LockoutRecord record)
		{
			ListViewItem item = new ListViewItem(record.IPAddress);
			// The expiry uses the same 12-hour format as the cache list.
			item.SubItems.Add(record.Expires.ToString("dd MMM yyyy hh:mm:ss tt"));
			item.Font = GetItemFont(record.Status, item);
			item.Tag = record;
			return item;
		}

		private void FillLockoutListView(List<LockoutRecord> list)
		{
			LockoutListView.Items.Clear();
			foreach (LockoutRecord record in list)
				LockoutListView.Items.Add(MakeLockoutListViewItem(record));
		}

		/// <summary>
		/// The database read is named FillLockoutDbAsync here, the reverse of the Fill/Db naming
		/// the other sections use.
		/// </summary>
		private async Task FillLockoutDataAsync()
		{
			var records = await FillLockoutDbAsync();
			FillLockoutListView(records);
		}

		/// <summary>
		/// Writes back locked-out addresses by Status. Deleted rows are removed by RecNo, Added
		/// rows are inserted and Edited rows are saved. Any other status is skipped.
		/// </summary>
		private async Task UpdateLockoutDataAsync()
		{
			List<LockoutRecord> list = new List<LockoutRecord>();
			foreach (ListViewItem item in LockoutListView.Items)
				list.Add(item.Tag as LockoutRecord);

            DbConnection conn;
            
            if (IsSql())
            {
                conn = new SqlConnection(serverSettings.ConnectionString);
            }
            else
            {
               conn = new SqliteConnection(serverSettings.ConnectionString);
            }            
            await conn.OpenAsync();
            try
            {
                // The records are written one by one on one connection. Records handled before an
                // exception stay written.
                foreach(LockoutRecord rec in list)
                {
                    if (rec.Status == DataStatus.Deleted)
                    {
                        await DeleteLockoutAsync(conn, rec.RecNo);
                    }
                    else if (rec.Status == DataStatus.Added)
                    {
                        await InsertLockoutAsync(conn, rec);
                    }
                    else if (rec.Status == DataStatus.Edited)
                    {
                        await SaveLockoutAsync(conn, rec);
                    }
                }
            }
            finally
            {
                conn.Close();
            }
		}
              
        private async Task<List<LockoutRecord>> FillLockoutDbAsync()
		{
			List<LockoutRecord> list = new List<LockoutRecord>();
			
            DbConnection conn;
            
            if (IsSql())
            {
                conn = new SqlConnection(serverSettings.ConnectionString);
            }
            else
            {
               conn = new SqliteConnection(serverSettings.ConnectionString);
            }
            
            await conn.OpenAsync();
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Lists locked-out addresses sorted by IPAddress text, so the order is by
                    // string, not by numeric address.
                    cmd.CommandText = "SELECT RecNo,IPAddress,Expires FROM LockedOut ORDER BY IPAddress";
                    DbDataReader reader = await cmd.ExecuteReaderAsync();
                    try
                    {
                        while (await reader.ReadAsync())
                        {
                            list.Add(new LockoutRecord
                            {
                                RecNo = Convert.ToInt32(reader["RecNo"]),
                                IPAddress = reader["IPAddress"].ToString().Trim(),
                                Expires = Convert.ToDateTime(reader["Expires"])
                            });
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
                return list;
            }
            finally
            {
                conn.Close();
            }
		}

        #endregion

        #region SpamAssassin methods

        private async Task FillSpamAssassinDataAsync()
        {
           // The connection string is given to the object when it is built. UpdateAsync later uses
           // it without being passed one.
           spamAssassin = new SpamAssassin(serverSettings.ConnectionString);
           await spamAssassin.LoadAsync();
           saBindingSource.DataSource = spamAssassin;
        }

        private async Task UpdateSpamAssassinDataAsync()
        {
           // EndEdit commits the bound controls' pending edits into spamAssassin before it saves.
           saBindingSource.EndEdit();
           await spamAssassin.UpdateAsync();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// An empty helpTopic does nothing. A topic containing ".htm" opens that page of the help
        /// file directly. Any other text is looked up in the keyword index. A null topic makes
        /// IndexOf throw, and the catch shows that message.
        /// </summary>
        private void helpButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (helpTopic == "")
					return;
				if (helpTopic.IndexOf(".htm") > -1)
					Help.ShowHelp(this, MailServerMainForm.HelpFileName, HelpNavigator.Topic, helpTopic);
				else
					Help.ShowHelp(this, MailServerMainForm.HelpFileName, HelpNavigator.KeywordIndex, helpTopic);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void browseButton_Click(object sender, EventArgs e)
		{
			// The dialog opens at the current path. Cancelling leaves the text box unchanged.
			avFolderBrowserDlg.SelectedPath = clamAVPathTextBox.Text;
			if (avFolderBrowserDlg.ShowDialog() == DialogResult.OK)
			{
				clamAVPathTextBox.Text = avFolderBrowserDlg.SelectedPath;
			}
		}

		private void ClamAVLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("https://docs.google.com/document/d/1W1Tyu9Fd-SBJ0ne4kG7q2r1JFhAZOvI9kbCcjrpRqFY/edit");
        }

		private void checkIfServiceHyperLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The message shown depends only on what ServiceIsRunning returns.
			if(ServiceIsRunning())
				MessageBox.Show("ClamAV is running as a service", "Success", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else
				MessageBox.Show("ClamAV is NOT running as a service", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}		

		private void AddToListButtonClick(object sender, EventArgs e)
		{			
		}

		/// <summary>
		/// Appends one row per line of the chosen file to the first table of dataSet, in its Data
		/// column. Rows are added only to the in-memory table, and nothing is saved here. A file of
		/// three lines, one of them blank, adds three rows, including an empty one, and reports 3
		/// entries. Cancelling the dialog changes nothing. The table must have a Data column, or
		/// the assignment throws.
		/// </summary>
		private void AddEntries(string title, DataSet dataSet)
		{
			openFileDialog1.Title = title;
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				List<string> list = GetListFromFile(openFileDialog1.FileName);

				DataTable dataTable = dataSet.Tables[0];

				int counter = 0;
				foreach (string item in list)
				{
					DataRow row = dataTable.NewRow();
					row["Data"] = item;
					dataTable.Rows.Add(row);
					counter++;
				}
				MessageBox.Show(string.Format("{0} entries have been added", counter));
			}
		}

		private List<string> GetListFromFile(string fileName)
		{
			List<string> list = new List<string>();
			using (StreamReader reader = new StreamReader(fileName))
			{
				// Peek returns -1 once the last line has been read, so a final line break does not
				// add an extra empty entry. Blank lines inside the file are kept.
				while (reader.Peek() != -1)
				{
					string str = reader.ReadLine();
					list.Add(str);
				}
			}
			return list;
		}

        private void countryListLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {            
            Process.Start("https://en.wikipedia.org/wiki/List_of_ISO_3166_country_codes");
        }

		/// <summary>
		/// The handler is async void, so it catches every exception itself and shows it, instead of
		/// letting it escape the event.
		/// </summary>
		private async void testLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                if (await SpamAssassin.CheckServerAsync(saServerTextBox.Text, (int)saPortUpDown.Value))
                {
                    MessageBox.Show("Service appears to be responding.", "Testing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // CheckStatus supplies the reason text after a failed check.
                    MessageBox.Show("Service is not responding. " + SpamAssassin.CheckStatus, "Testing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the address entered in the dialog, or null when the dialog is cancelled. The
        /// modal form is disposed in finally, because closing a dialog shown with ShowDialog does
        /// not dispose it.
        /// </summary>
        private string GetIpAddress()
        {            
            InputBoxForm form = new InputBoxForm();
            try
            {
                form.IpAddress = "";
                if (form.ShowDialog() == DialogResult.OK)
                    return form.IpAddress;
                return null;
            }
            finally
            {
                form.Dispose();
            }
        }

        private void bannedHostTextBox_Validating(object sender, CancelEventArgs e)
        {
            TextBox t = sender as TextBox;
            string s = t.Text;
            int n = s.IndexOf("/");
            if (n > -1)
            {
                string ip = s.Substring(0, n);
                try
                {
                    IPAddress adr = IPAddress.Parse(ip);
                    int max = adr.AddressFamily == AddressFamily.InterNetworkV6 ? 128 : 32;
                    string protocol = max == 128 ? "IPv6" : "IPv4";
                    int cidr = System.Convert.ToInt32(s.Substring(n + 1));
                    if (cidr > max)
                    {                       
                        MessageBox.Show(string.Format("CIDR Length for {0} addresses cannot be larger than {1}", protocol, max), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.Cancel = true;
                    }
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }         
        }
        #region IP to GeoLocation
        private void geoLocationLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {            
            Process.Start("https://ip-get-geolocation.com/");
        }
        
        private void testGeolocationLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // An empty key is rejected before the test form opens. Otherwise the form gets the key
            // and the secure-connection choice.
            if (geolocationAPIKeyEdit.Text == "")
            {
                MessageBox.Show("Please specify IP to Geolocation API key", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);                
            }
            else
            {
                GeolocationTestForm form = new GeolocationTestForm(geolocationAPIKeyEdit.Text, useSecureGeolocationCheckBox.Checked);
                try
                {
                    form.ShowDialog();
                }
                finally
                {
                    // The modal form is disposed when it closes, whatever happens during the test.
                    form.Dispose();
                    form = null;
                }
            }    
        }
        #endregion
        /// <summary>
        /// Reporting lockouts depends on lockout being enabled. Unchecking lockout also clears and
        /// disables the report box. Checking lockout again re-enables the box but leaves it
        /// unchecked.
        /// </summary>
        private void EnableLockout_CheckedChanged(object sender, EventArgs e)
        {
            if (!enableLockout.Checked)
            {               
                abReportLockoutCheckBox.Checked = false;
                abReportLockoutCheckBox.Enabled = false;
            }
            else 
            {
                abReportLockoutCheckBox.Enabled = true;
            }
        }

        private void abuseIPDbLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("https://www.abuseipdb.com/");
        }

        /// <summary>
        /// Runs the blacklist update on a BackgroundWorker so the form stays responsive. All
        /// handlers are attached, and the wait form is created, before RunWorkerAsync, so the first
        /// progress report already finds progressWaitForm. The wait form is shown modelessly after
        /// the work starts.
        /// </summary>
        private void ProcessBlacklistDownload()
        {
            BackgroundWorker worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true

            };
            worker.DoWork += new DoWorkEventHandler((sender, e) =>
            {
                // A new database object is built on the worker thread. Its Canceled flag becomes
                // e.Cancel, which RunWorkerCompleted reports as Cancelled.
                AbuseIPDBDatabases db = new AbuseIPDBDatabases(serverSettings.ConnectionString);
                db.UpdateBlackListDbFromWorker(sender as BackgroundWorker);
                if (db.Canceled)
                {
                    e.Cancel = true;
                }
                else
                {
                    e.Result = "Blacklist database has been updated";
                }
            });
            worker.ProgressChanged += new ProgressChangedEventHandler((sender, e) =>
            {
                // The null check covers reports that arrive after the completed handler has
                // cleared progressWaitForm.
                if (progressWaitForm != null)
                {
                    progressWaitForm.Progress = e.ProgressPercentage;
                }
            });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
            {
                if (progressWaitForm != null)
                {
                    // The wait form is disposed and cleared before any result message, so it does
                    // not stay open behind the message box.
                    progressWaitForm.Dispose();
                    progressWaitForm = null;
                }
                // Error and Cancelled are checked before e.Result is read, because reading Result
                // after an error or a cancellation throws.
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if(e.Cancelled)
                {
                    MessageBox.Show("Operation has been canceled", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(e.Result.ToString(), "Blacklist database", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // After a successful download, the settings are reloaded so the label can show
                    // the new last-download time.
                    abuseSettings.FillData();
                    abBlacklistLastDownloadedResultLabel.Text = abuseSettings.LastBLDownloaded.ToString();
                }
            });
            progressWaitForm = new WaitForm(worker, this);
            progressWaitForm.SetStatus("Updating blacklist database");
            worker.RunWorkerAsync();
            progressWaitForm.Show();
        }

        private void DownloadNowButton_Click(object sender, EventArgs e)
        {
            // A locked blacklist database stops the action before the user is asked anything.
            if (AbuseIPDBDatabases.IsBlacklistDbLocked(serverSettings.ConnectionString))
            {
                MessageBox.Show("Blacklist database is currently locked, possibly, is getting updated. Please try later.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (MessageBox.Show("This may impact your server performance for few minutes,\r\nwhile the database is updating.\r\nWould you like to proceed?", "Updating Blacklist Database", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                try
                {
                    // The current settings are committed and saved before the download starts. An
                    // exception from either is shown, and the download is not started.
                    abuseIPDBBindingSource.EndEdit();
                    abuseSettings.Update();                    
                    ProcessBlacklistDownload();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Enables the download-interval controls and the download button, and shows the
        /// last-download labels, only while the blacklist option is on.
        /// </summary>
        private void SetUseBlacklistControls(bool onoff)
        {
            abDownloadIntervalLabel.Enabled = onoff;
            abDownloadIntervalUpDown.Enabled = onoff;
            downloadNowButton.Enabled = onoff;
            abBlacklistLastDownloadedLabel.Visible = onoff;
            abBlacklistLastDownloadedResultLabel.Visible = onoff;
        }

        private void abUseBlacklistCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SetUseBlacklistControls(abUseBlacklistCheckBox.Checked);
        }

        private void abEyeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (abEyeCheckBox.Checked)
            {
                // '\0' turns masking off, so the key shows as plain text. '●' hides each character
                // again.
                abAPIKeyTextBox.PasswordChar = '\0';
            }
            else
            {
                abAPIKeyTextBox.PasswordChar = '●';
            }
        }

        private void geoIpEyeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (geoIpEyeCheckBox.Checked)
            {
                // Same show/hide toggle as the AbuseIPDB key, applied to the geolocation key box.
                geolocationAPIKeyEdit.PasswordChar = '\0';
            }
            else
            {
                geolocationAPIKeyEdit.PasswordChar = '●';
            }
        }

        private void abEnabledCheckBox_Validated(object sender, EventArgs e)
        {
            // Enabling AbuseIPDB with an empty key puts an error mark on the checkbox. An empty
            // string clears the mark.
            if (abEnabledCheckBox.Checked && string.IsNullOrEmpty(abAPIKeyTextBox.Text))
            {
                errorProvider.SetError(abEnabledCheckBox, "Please specify API key, or disable AbuseIPDb");
            }
            else
            {
                errorProvider.SetError(abEnabledCheckBox, string.Empty);
            }
        }

        private void abEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Re-runs the check on every toggle, so the error mark updates at once instead of only
            // when focus leaves the checkbox.
            abEnabledCheckBox_Validated(sender, new EventArgs());
        }       
        
        #endregion

        /// <summary>
        /// Maps the clicked LinkLabel's Tag to its list: "AOH" to allowed-only, "TH" to trusted,
        /// "BH" to banned. A sender that is not a LinkLabel, a null or empty Tag, or any other
        /// text, including a different case such as "aoh", returns null.
        /// </summary>
        private ListView GetTargetListView(object sender)
        {
            if (sender is LinkLabel)
            {
                LinkLabel l = (LinkLabel)sender;
                if (l.Tag == null)
                {
                    return null;
                }else
                {
                    string tag = l.Tag.ToString();
                    if (string.IsNullOrEmpty(tag))
                    {
                        return null;
                    }
                    else if (tag == "AOH")
                    {
                        return AOHListView;
                    }
                    else if (tag == "TH")
                    {
                        return THListView;
                    }
                    else if (tag == "BH")
                    {
                        return BHListView;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        private void AddLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ListView lv = GetTargetListView(sender);
            // Without a target list there is nowhere to add the entry, so an error is shown and
            // the handler stops.
            if (lv == null)
            {
                MessageBox.Show("Unable to pick up target ListView", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            AddIPEntryForm form = new AddIPEntryForm ();
            try
            {   
                if (form.ShowDialog() == DialogResult.OK)
                {                    
                    // The new record is marked Added, so the row shows in bold and the record is
                    // handed on with the rest of the list on the next save.
                    lv.Items.Add(MakeListViewItem(new IPPair { Data = form.Data, Status = DataStatus.Added}));
                }
            }
            finally
            {
                // Disposes the modal dialog, since closing it does not.
                form.Dispose();
            }            
        }
    }
    #endregion
}
