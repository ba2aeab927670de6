/*
 * Runs the main form's mailbag and outbox tabs and several menu commands: dragging users and
 * domains between domain groups, adding, editing and deleting mailbags, browsing and managing the
 * outbox queue, and import, backup, restore and database maintenance. Most handlers pass
 * serverSettings.ConnectionString to a static data-layer call and then refill the affected list.
 * The outbox list is always rebuilt from a fresh query, and the filter combo box is applied row by
 * row while the list is filled. The fields currentSortCol and descending persist between header
 * clicks, so a refresh can reapply the last chosen sort. Backup and restore run on a
 * BackgroundWorker behind dbcWaitForm, and they start only when ServerIsRunning reports both
 * services stopped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using MailServerUi.com.galranex.www;
using Microsoft.Data.Sqlite;
using System.Data;

namespace MailServerUi
{
    public partial class MailServerMainForm : Form
    {
        /// <summary>
        /// Handles two kinds of drop. A ListViewItem comes from usersListView_ItemDrag and moves a
        /// user. A TreeNode moves a domain node. Level-1 nodes are treated as domain groups and
        /// level-2 nodes as the domains under them. Level-0 nodes are never a valid source or
        /// target.
        /// </summary>
        private async void domainsTreeView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Drop coordinates arrive in screen space. They must be converted to tree client
            // coordinates before hit testing, or GetNodeAt would test the wrong point.
            System.Drawing.Point targetPoint = domainsTreeView.PointToClient(new System.Drawing.Point(e.X, e.Y));
            TreeNode targetNode = domainsTreeView.GetNodeAt(targetPoint);
            // Dropping onto empty space in the tree does nothing.
            if (targetNode == null)
                return;
            if (e.Data.GetDataPresent(typeof(ListViewItem)))
            {
                if (targetNode.Level > 0)
                {
                    ListViewItem draggedItem = (ListViewItem)e.Data.GetData(typeof(ListViewItem));
                    string draggedUser = draggedItem.Text;
                    string targetGroup;
                    // Dropping onto a domain resolves to the group that holds it. For example, a
                    // drop on a domain under group "Sales" gives targetGroup "Sales", the same as
                    // dropping on "Sales" itself.
                    if (targetNode.Level == 1)
                        targetGroup = targetNode.Text;
                    else
                        targetGroup = targetNode.Parent.Text;
                    // MoveItem takes currentDomainGroup as the source group, so the dragged user
                    // is assumed to belong to the group whose users are currently listed.
                    MoveItem(draggedUser, targetGroup);
                    // Reloads the current group's users so the moved user drops out of the list.
                    await FillUsersAndDistribListsAsync(currentDomainGroup);
                }
            }
            else if (e.Data.GetDataPresent(typeof(TreeNode)))
            {
                TreeNode draggedNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
                if (targetNode.Level != 0 && draggedNode.Level != 0)
                {
                    // Only domains (level 2) move, and only to a different group. A drop on a
                    // sibling domain or on the domain's own group is ignored, because both resolve
                    // to the group it is already in.
                    if (draggedNode.Level == 2 && draggedNode.Parent != targetNode.Parent && draggedNode.Parent != targetNode)
                    {
                        string draggedDomain = draggedNode.Text;
                        string targetGroup;
                        if (targetNode.Level == 1)
                            targetGroup = targetNode.Text;
                        else
                            targetGroup = targetNode.Parent.Text;
                        // The node is detached before it is re-added, because a TreeNode can
                        // belong to only one collection at a time.
                        domainsTreeView.Nodes.Remove(draggedNode);
                        if (targetNode.Level == 1)
                            targetNode.Nodes.Add(draggedNode);
                        else
                            targetNode.Parent.Nodes.Add(draggedNode);
                        // The tree is rearranged first and the database move follows. The tree is
                        // not reloaded afterwards, so it keeps the position set above.
                        await MoveDomainAsync(draggedDomain, targetGroup);
                    }
                }
            }
        }

        private void domainsTreeView_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Accepts whatever effect the drag source offers, so both user and domain drags can be
            // dropped. If Effect stays None, DragDrop is never raised.
            e.Effect = e.AllowedEffect;
        }

        private void usersListView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Only left-button drags start a move. The ListViewItem itself is the drag data that
            // domainsTreeView_DragDrop reads back with GetData(typeof(ListViewItem)).
            if (e.Button == MouseButtons.Left)
            {
                DoDragDrop(e.Item, DragDropEffects.Move);
            }
        }

        private void MoveItem(string draggedUser, string targetDomainGroup)
        {
            // The users path is passed along with both group names, so the move covers whatever
            // the data layer stores under UsersPath, not just the database rows.
            Galranex.MailServer.Data.Users.MoveUserToDomainGroup(serverSettings.ConnectionString, serverSettings.UsersPath, draggedUser, currentDomainGroup, targetDomainGroup);
        }

        private async Task MoveDomainAsync(string draggedDomain, string targetDomainGroup)
        {
            await Galranex.MailServer.Data.DomainsAndGroups.MoveDomainToDomainGroupAsync(serverSettings.ConnectionString, draggedDomain, targetDomainGroup);
        }

        /// <summary>
        /// Builds a new mailbag record from the stored default mailbag settings. The domain,
        /// aliases and valid recipients are blanked so the defaults never supply those fields. The
        /// object passed to SetMailbagRecord is the one inserted, so the dialog's edits reach the
        /// database only through that instance.
        /// </summary>
        private async void newMailbagButton_Click(object sender, EventArgs e)
        {
            EditMailbagForm editMailbagForm = new EditMailbagForm(serverSettings.ConnectionString, serverOptions);
            try
            {
                editMailbagForm.Text = "Add Mailbag";
                Galranex.MailServer.Data.Records.MailbagRecord mailbagRecord = new Galranex.MailServer.Data.Records.MailbagRecord();
                Galranex.MailServer.Data.Records.DefaultMailbagRecord defaultMailbagRecord = Galranex.MailServer.Data.Mailbags.GetDefaultMailbagRecord(serverSettings.ConnectionString);
                mailbagRecord.AssignDefaults(defaultMailbagRecord);
                mailbagRecord.DomainName = "";
                mailbagRecord.Aliases = "";
                mailbagRecord.ValidRecipients = "";
                editMailbagForm.SetMailbagRecord(mailbagRecord);
                // Nothing is written and the list is not refreshed unless the dialog returns OK.
                if (editMailbagForm.ShowDialog() == DialogResult.OK)
                {
                    await Galranex.MailServer.Data.Mailbags.InsertMailbagAsync(serverSettings.ConnectionString, mailbagRecord);
                    await FillMailbagsAsync();
                }
            }
            finally
            {
                // A form shown with ShowDialog is not disposed when it closes, so it is disposed
                // here in every case.
                editMailbagForm.Dispose();
            }
        }

        /// <summary>
        /// Deletes only the first selected mailbag. The item's text is the mailbag's domain name
        /// and serves as the key for the delete.
        /// </summary>
        private async void deleteMailbagButton_Click(object sender, EventArgs e)
        {
            if (mailbagsListView.SelectedItems.Count > 0)
            {
                ListViewItem selectedItem = mailbagsListView.SelectedItems[0];
                string domainName = selectedItem.Text;
                if (MessageBox.Show("Are you sure you want to delete the mailbag " + domainName + "?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    await Galranex.MailServer.Data.Mailbags.DeleteMailbagAsync(serverSettings.ConnectionString, domainName);
                    // Removes the single list item directly instead of reloading the whole mailbag
                    // list.
                    mailbagsListView.Items.Remove(selectedItem);
                }
            }
        }

        private async void editMailbagButton_Click(object sender, EventArgs e)
        {
            if (mailbagsListView.SelectedItems.Count > 0)
            {
                ListViewItem selectedItem = mailbagsListView.SelectedItems[0];
                string domainName = selectedItem.Text;
                if (mailbagsListView.SelectedItems.Count > 0)
                {
                    EditMailbagForm editMailbagForm = new EditMailbagForm(serverSettings.ConnectionString, serverOptions);
                    try
                    {
                        // Loads the current record by its domain name, so the dialog starts from
                        // stored values rather than from the list's columns.
                        Galranex.MailServer.Data.Records.MailbagRecord mailbagRecord = await Galranex.MailServer.Data.Mailbags.GetMailbagRecordAsync(serverSettings.ConnectionString, domainName);
                        editMailbagForm.SetMailbagRecord(mailbagRecord);
                        if (editMailbagForm.ShowDialog() == DialogResult.OK)
                        {
                            await Galranex.MailServer.Data.Mailbags.UpdateMailbagAsync(serverSettings.ConnectionString, mailbagRecord);
                            // After the mailbag is saved, its Suspended flag is copied onto the
                            // delivery queue for that domain. Outbox items for the mailbag then
                            // show the same suspended state on their next refresh.
                            await Galranex.Delivery.DeliveryQueue.ChangeSuspendedAsync(serverSettings.ConnectionString, mailbagRecord.DomainName, mailbagRecord.Suspended);
                            await FillMailbagsAsync();
                        }
                    }
                    finally
                    {
                        editMailbagForm.Dispose();
                    }
                }
            }
        }

        private void refreshOutboxButton_Click(object sender, EventArgs e)
        {
            // Reloads the outbox, then reapplies the last header sort by simulating a click on
            // currentSortCol.
            FillOutboxListView();
            outboxListView_ColumnClick(sender, new ColumnClickEventArgs(currentSortCol));
        }

        /// <summary>
        /// Rebuilds the outbox list from a DataView, keeping the view's sort order. A row is shown
        /// when it matches the filter combo box. Index 0 shows every row. Index 1 shows only rows
        /// with an empty MailbagDomain. Any other index shows only rows whose MailbagDomain equals
        /// the combo text, ignoring case.
        /// </summary>
        private void FillOutboxListView(DataView view)
        {
            if (outboxListView.InvokeRequired)
            {
                // When called from a worker thread, the method re-enters itself on the list's UI
                // thread through Invoke. On that thread InvokeRequired is false, so the else
                // branch runs.
                FillOutboxListViewDelegate fillOutboxListViewDelegate = new FillOutboxListViewDelegate(FillOutboxListView);
                outboxListView.Invoke(fillOutboxListViewDelegate, new object[] { view });
            }
            else
            {
                outboxListView.Items.Clear();
                foreach (DataRowView row in view)
                {
                    string mailbag = row["MailbagDomain"].ToString();
                    bool add = false;

                    // The indices match the fixed entries that FillOutboxComboBox adds first:
                    // "All" at 0 and "All but mailbags" at 1, followed by mailbag names.
                    switch (outboxFilterComboBox.SelectedIndex)
                    {
                        case 0:
                            add = true;
                            break;
                        case 1:
                            add = mailbag == "";
                            break;
                        default:
                            add = string.Compare(outboxFilterComboBox.Text, mailbag, true) == 0;
                            break;
                    }
                    if (add)
                    {
                        ListViewItem item = new ListViewItem();
                        string idString = row["ID"].ToString();
                        // The queue ID is shown without its extension; everything after the last
                        // dot is dropped.
                        string idWithoutExtension = Path.GetFileNameWithoutExtension(idString);
                        item.Text = idWithoutExtension;
                        // Column 1 holds RecNo. The delete, send-now, history and view handlers
                        // parse SubItems[1] as the record number, so the column order must not
                        // change.
                        item.SubItems.Add(row["RecNo"].ToString());
                        item.SubItems.Add(row["Priority"].ToString());
                        bool processing = (bool)row["Processing"];
                        bool suspended = (bool)row["Suspended"];
                        // The status column is computed from two flags, and Suspended takes
                        // precedence over Processing. It has no backing data column, which is why
                        // outboxListView_ColumnClick refuses to sort column 3.
                        if (suspended)
                            item.SubItems.Add("Suspended");
                        else if (processing)
                            item.SubItems.Add("Processing");
                        else
                            item.SubItems.Add("Waiting");
                        item.SubItems.Add(row["FromAddress"].ToString());
                        string toaddress = row["ToAddresses"].ToString().Replace('|', ' ');
                        int pos = toaddress.IndexOf('|');
                        if (pos > -1)
                            toaddress = toaddress.Remove(pos);
                        item.SubItems.Add(toaddress);
                        item.SubItems.Add(row["Subject"].ToString());
                        // Shifting right by 10 divides the byte count by 1024 and rounds down.
                        // 3000 bytes gives 2 KB. 500 bytes gives 0, which is raised to 1, so no
                        // message shows as 0 KB.
                        long l = Convert.ToInt64(row["Size"]) >> 10;
                        if (l == 0)
                            l = 1;
                        // The "n0" format adds digit grouping in the current culture with no
                        // decimals, so 15000 shows as 15,000 in English cultures.
                        item.SubItems.Add(l.ToString("n0"));
                        // Times are shown as month, day and time with no year, so items from
                        // different years can look alike in this column.
                        item.SubItems.Add(Convert.ToDateTime(row["Created"]).ToString("MMM-dd HH:mm:ss"));
                        item.SubItems.Add(Convert.ToDateTime(row["NextAttemptTime"]).ToString("MMM-dd HH:mm:ss"));
                        item.SubItems.Add(row["Attempts"].ToString());
                        item.SubItems.Add(row["MailbagDomain"].ToString());
                        item.SubItems.Add(row["AuthUser"].ToString());
                        outboxListView.Items.Add(item);
                    }
                }
                // The count label is refreshed only after the list has been fully rebuilt.
                UpdateOutboxCountLabel();
            }
        }

        /// <summary>
        /// Each header click queries the queue again and sorts the fresh table rather than
        /// reordering existing items. Column -1 is a pseudo column used by outboxTabPage_Enter for
        /// delivery order. It leaves currentSortCol and descending untouched. Column 3 (status) has
        /// no data column and is rejected with a message.
        /// </summary>
        private void outboxListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column != 3)
            {
                DataTable dataTable = Galranex.Delivery.DeliveryQueue.GetRelayItems(serverSettings.ConnectionString);
                DataView dataView = dataTable.DefaultView;
                string sortCol;
                if (e.Column == -1)
                {
                    // Delivery order puts the highest Priority first and, within the same
                    // priority, the earliest NextAttemptTime first.
                    sortCol = "Priority desc,NextAttemptTime";
                    dataView.Sort = sortCol;
                    FillOutboxListView(dataView);
                    sortByDeliveryOrderButton.Checked = true;
                }
                else
                {
                    // Clicking the same column again reverses the direction. Clicking a new column
                    // keeps the current direction: if descending is true, a first click on column
                    // 7 sorts by "Size desc".
                    if (e.Column == currentSortCol)
                        descending = !descending;
                    currentSortCol = e.Column;
                    // The mapping mirrors the SubItems order built in FillOutboxListView. Any
                    // unlisted index falls back to RecNo.
                    switch (e.Column)
                    {
                        case 0:
                            sortCol = "ID";
                            break;
                        case 1:
                            sortCol = "RecNo";
                            break;
                        case 2:
                            sortCol = "Priority";
                            break;
                        case 4:
                            sortCol = "FromAddress";
                            break;
                        case 5:
                            sortCol = "ToAddresses";
                            break;
                        case 6:
                            sortCol = "Subject";
                            break;
                        case 7:
                            sortCol = "Size";
                            break;
                        case 8:
                            sortCol = "Created";
                            break;
                        case 9:
                            sortCol = "NextAttemptTime";
                            break;
                        case 10:
                            sortCol = "Attempts";
                            break;
                        case 11:
                            sortCol = "MailbagDomain";
                            break;
                        case 12:
                            sortCol = "AuthUser";
                            break;
                        default:
                            sortCol = "RecNo";
                            break;
                    }
                    if (descending)
                        sortCol += " desc";
                    dataView.Sort = sortCol;
                    FillOutboxListView(dataView);
                    // A column sort replaces delivery order, so the delivery-order button is
                    // unchecked.
                    sortByDeliveryOrderButton.Checked = false;
                }
            }
            else
                MessageBox.Show("Cannot sort by this column", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Uses a new DataView with no Sort, so rows appear in the order the query returns them,
        /// and any earlier column sort is not kept.
        /// </summary>
        private void FillOutboxListView()
        {
            DataTable dataTable = Galranex.Delivery.DeliveryQueue.GetRelayItems(serverSettings.ConnectionString);
            DataView dataView = new DataView(dataTable);
            FillOutboxListView(dataView);
        }

        private void outboxTabPage_Enter(object sender, EventArgs e)
        {
            // The combo box must be filled first, because the list fill reads its SelectedIndex.
            // Setting SelectedIndex to 0 there also raises SelectedIndexChanged, which fills the
            // list.
            FillOutboxComboBox();
            FillOutboxListView();
            // Passing -1 selects delivery order on every entry to the tab.
            outboxListView_ColumnClick(sender, new ColumnClickEventArgs(-1));
        }

        private void FillOutboxComboBox()
        {
            outboxFilterComboBox.Items.Clear();
            outboxFilterComboBox.Items.Add("All");
            outboxFilterComboBox.Items.Add("All but mailbags");
            // Mailbag filter entries come from whatever mailbagsListView currently holds, so a
            // mailbag missing from that list cannot be chosen.
            foreach (ListViewItem item in mailbagsListView.Items)
                outboxFilterComboBox.Items.Add(item.Text);
            outboxFilterComboBox.SelectedIndex = 0;
        }

        private void deleteOutboxItemsButton_Click(object sender, EventArgs e)
        {
            // Nothing happens without a selection. Every selected item's RecNo from column 1 is
            // collected for one bulk delete.
            if (outboxListView.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("Are you sure you want to delete selected outbox items?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    List<int> recNoList = new List<int>();
                    foreach (ListViewItem item in outboxListView.SelectedItems)
                    {
                        recNoList.Add(Convert.ToInt32(item.SubItems[1].Text));
                    }
                    // The count comes back from the data layer, so the message reports the rows
                    // actually deleted, which may be fewer than the selection.
                    int count = Galranex.Delivery.DeliveryQueue.WipeDeliveryItems(serverSettings.ConnectionString, recNoList);
                    FillOutboxListView();
                    MessageBox.Show(count.ToString() + " items have been deleted", "Deleting delivery items", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }

        private void outboxFilterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillOutboxListView();
        }

        /// <summary>
        /// Sets the next attempt time of every selected queue item to the local current time, so
        /// the delivery process sees them as due.
        /// </summary>
        private void sendNowOutboxButton_Click(object sender, EventArgs e)
        {
            if (outboxListView.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("You are just about to set the Next Attempt Time to the current time for selected outbox items.\r\nAre you sure?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    List<int> recNoList = new List<int>();
                    foreach (ListViewItem item in outboxListView.SelectedItems)
                    {
                        recNoList.Add(Convert.ToInt32(item.SubItems[1].Text));
                    }
                    int count = Galranex.Delivery.DeliveryQueue.SetNextDeliveryDateTime(serverSettings.ConnectionString, recNoList, DateTime.Now);
                    FillOutboxListView();
                    MessageBox.Show("For " + count.ToString() + " items have delivery time was set to \"Now\"", "Sending messages now", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    FillOutboxListView();
                }
            }
        }

        private void historyOutboxButton_Click(object sender, EventArgs e)
        {
            // Shows history for the first selected item only. An empty string from the data layer
            // means no history was recorded.
            if (outboxListView.SelectedItems.Count > 0)
            {
                ListViewItem item = outboxListView.SelectedItems[0];
                int recNo = Convert.ToInt32(item.SubItems[1].Text);
                string history = Galranex.Delivery.DeliveryQueue.GetRelayItemHistory(serverSettings.ConnectionString, recNo);
                if (history != "")
                {
                    DeliveryHistoryForm historyForm = new DeliveryHistoryForm();
                    try
                    {
                        // The form's HistoryText is set before ShowDialog so the text is present
                        // when the dialog opens.
                        historyForm.HistoryText = history.ToString();
                        historyForm.ShowDialog();
                    }
                    finally
                    {
                        historyForm.Dispose();
                    }
                }
                else
                {
                    MessageBox.Show("The item does not have a recorded history.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        private void viewLogButton_Click(object sender, EventArgs e)
        {
            ViewLogForm viewLogForm = new ViewLogForm(serverOptions, serverSettings);
            try
            {
                viewLogForm.ShowDialog();
            }
            finally
            {
                viewLogForm.Dispose();
            }
        }

        /// <summary>
        /// Stops whichever log listener is active. The pipe listener is checked first. Otherwise
        /// the thread-based listener is cancelled and its thread aborted and joined, with every
        /// exception swallowed so closing always completes.
        /// </summary>
        private void MailServerMainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (pipeLogListener != null)
            {
                pipeLogListener.Cancel();
            }
            else if (logListener != null)
            {
                try
                {
                    logListener.Cancel();
                    logListenerThread.Abort();
                    logListenerThread.Join();
                }
                catch { }
            }
        }

        private void smtpPluginsMenuItem_Click(object sender, EventArgs e)
        {
            // The plugin list file is looked up at "Plugins.xml" under the program path.
            PluginsForm pluginsForm = new PluginsForm(serverSettings.ProgramPath + "/Plugins.xml");
            try
            {
                pluginsForm.ShowDialog();
            }
            finally
            {
                pluginsForm.Dispose();
            }
        }

        private void helpIndexMenuItem_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, HelpFileName);
        }

        /// <summary>
        /// Shows one of two about boxes depending on isPAVersion. One branch takes its start time
        /// from the stored stats record, the other from serverSettings.Started. Any exception,
        /// including a failed stats lookup, is reported by the outer catch instead of escaping the
        /// async void handler.
        /// </summary>
        private async void aboutMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (isPAVersion)
                {
                    PAAboutBox aboutBox = new PAAboutBox(serverSettings.License, (await Galranex.MailServer.Data.StatsManager.GetStatsRecordAsync(serverSettings.ConnectionString)).StartDateTime);
                    try
                    {
                        aboutBox.ShowDialog();
                    }
                    finally
                    {
                        aboutBox.Dispose();
                        aboutBox = null;
                    }
                }
                else
                {
                    DateTime startTime;
                    try
                    {
                        // Parses the stored start time strictly as day/month/year with a 24-hour
                        // time, using cultureInfo. Any text that does not match exactly falls back
                        // to the current time.
                        startTime = DateTime.ParseExact(serverSettings.Started, "dd/MM/yyyy HH:mm:ss", cultureInfo);
                    }
                    catch
                    {
                        startTime = DateTime.Now;
                    }
                    AboutBox aboutBox = new AboutBox(serverSettings.License, startTime);
                    try
                    {
                        aboutBox.ShowDialog();
                    }
                    finally
                    {
                        aboutBox.Dispose();
                        aboutBox = null;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error retrieving assembly information: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void mailboxButton_Click(object sender, EventArgs e)
        {
            if (usersListView.SelectedItems.Count > 0)
            {
                ViewMailbox(usersListView.SelectedItems[0]);
            }
        }

        /// <summary>
        /// The item's image index marks its kind. Aliases and distribution lists have no mailbox
        /// and are rejected. Any other item opens the mailbox form for that name within
        /// currentDomainGroup.
        /// </summary>
        private void ViewMailbox(ListViewItem item)
        {
            if (item.ImageIndex == (int)Images.Alias)
            {
                MessageBox.Show("Cannot display a mailbox for an alias", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else if (item.ImageIndex == (int)Images.DistribList)
            {
                MessageBox.Show("Cannot display a mailbox for a distribution list", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                MailboxesForm mailboxesForm = new MailboxesForm(serverSettings.ConnectionString, serverSettings.UsersPath, item.Text, currentDomainGroup, serverOptions.LocalHost);
                try
                {
                    mailboxesForm.ShowDialog();
                }
                finally
                {
                    mailboxesForm.Dispose();
                }
            }
        }

        private void fixButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reindex the outbox?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                try
                {
                    // FixQueue reports what it removed through these ref counters, so both must
                    // start at zero for the message to show only this run's counts.
                    int orphanedFiles = 0;
                    int orphanedData = 0;
                    Galranex.Delivery.DeliveryQueue.FixQueue(serverSettings.ConnectionString, serverSettings.ProgramPath, ref orphanedFiles, ref orphanedData);
                    // The outbox is refilled only when something was removed; otherwise the list
                    // is left unchanged.
                    if (orphanedFiles > 0 || orphanedData > 0)
                    {
                        string s = string.Format("Outbox has been reindexed.  Found and removed {0} orphan outbox files,\r\nand {1} orphan database records.", orphanedFiles, orphanedData);
                        MessageBox.Show(s, "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        FillOutboxListView();
                    }
                    else
                        MessageBox.Show("No problems were found, and no changes were made", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// A null selectedPath leaves the dialog's previous selection in place. A cancelled dialog
        /// returns null, and callers test for null.
        /// </summary>
        private string GetFolderName(string selectedPath, string description)
        {
            if (selectedPath != null)
                folderBrowserDialog.SelectedPath = selectedPath;
            folderBrowserDialog.Description = description;
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                return folderBrowserDialog.SelectedPath;
            else
                return null;
        }

        private void importFromProVersionMenuItem_Click(object sender, EventArgs e)
        {
            string selectedPath = GetFolderName(null, "Select Location of Import Files");
            if (selectedPath != null)
            {
                if (MessageBox.Show("Import may take few minutes.  Do you want to proceed?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    try
                    {
                        // The folder goes to importWorker as its argument. If the worker is
                        // already busy, RunWorkerAsync throws InvalidOperationException, and the
                        // catch below shows it.
                        importWorker.RunWorkerAsync(selectedPath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
        }

        private void defaultUserSettingsMenuItem_Click(object sender, EventArgs e)
        {
            EditDefaultUserForm editDefaultUserForm = new EditDefaultUserForm(serverSettings.ConnectionString);
            try
            {
                editDefaultUserForm.ShowDialog();
            }
            finally
            {
                editDefaultUserForm.Dispose();
            }
        }

        private void defaultMailbagSettingsMenuItem_Click(object sender, EventArgs e)
        {
            EditDefaultMailbagForm editDefaultMailbagForm = new EditDefaultMailbagForm(serverSettings.ConnectionString);
            try
            {
                editDefaultMailbagForm.ShowDialog();
            }
            finally
            {
                editDefaultMailbagForm.Dispose();
            }
        }

        private void usersHelpButton_Click(object sender, EventArgs e)
        {
            // Each help button opens its own topic in the same help file.
            Help.ShowHelp(this, HelpFileName, HelpNavigator.Topic, "UserAccounts.htm");
        }

        private void domainsHelpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, HelpFileName, HelpNavigator.Topic, "DomainGroupsAndLocalDomains.htm");
        }

        private void mailbagHelpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, HelpFileName, HelpNavigator.Topic, "MailbagDomains.htm");
        }

        private async void registerMenuItem_Click(object sender, EventArgs e)
        {
            RegisterForm registerForm = new RegisterForm(serverSettings, isPAVersion);
            try
            {
                // After OK, the expiry display is updated and the options are saved. The license
                // is sent out only when the dialog's Submit flag is set.
                if (registerForm.ShowDialog() == DialogResult.OK)
                {
                    UpdateExpiryDate();
                    await serverOptions.UpdateAsync(serverSettings.ConnectionString);
                    if (registerForm.Submit)
                    {
                        SubmitToGalraNex((string)serverSettings.License);
                    }
                }
            }
            finally
            {
                registerForm.Dispose();
            }
        }

        private void SubmitToGalraNex(string license)
        {
            // Starts an asynchronous web service registration with the license, account e-mail and
            // program version. The outcome arrives later in validation_RegisterCompleted.
            Validation validation = new Validation();
            validation.RegisterWithVersionCompleted += new RegisterWithVersionCompletedEventHandler(validation_RegisterCompleted);
            validation.RegisterWithVersionAsync(0, license, serverSettings.AccountEmail, GetVersion());
        }

        private void validation_RegisterCompleted(object sender, RegisterWithVersionCompletedEventArgs e)
        {
            // A failed call carries its exception in e.Error; otherwise the service's reply text
            // is shown as is.
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                MessageBox.Show(e.Result, "Registration", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void supportMenuItem_Click(object sender, EventArgs e)
        {
            // Opens a support contact through the shell. One branch opens a mail link. The other
            // opens a login page, adding the account e-mail as a query value when AccountEmail is
            // not empty.
            if (isPAVersion)
            {
                Process.Start("mailto:support@reseller.example");
            }
            else
            {
                if (serverSettings.AccountEmail == "")
                {
                    Process.Start("https://www.mailvendor.example/rootpages/Login");
                }
                else
                {
                    Process.Start("https://www.mailvendor.example/rootpages/Login.aspx?account=" + System.Web.HttpUtility.HtmlEncode(serverSettings.AccountEmail));
                }
            }
        }

        private void viewOutboxItemButton_Click(object sender, EventArgs e)
        {
            if (outboxListView.SelectedItems.Count > 0)
            {
                ListViewItem item = outboxListView.SelectedItems[0];
                int recNo = Convert.ToInt32(item.SubItems[1].Text);
                // An empty string from the content lookup is treated as a failure to read the
                // item.
                string text = Galranex.Delivery.DeliveryQueue.GetRelayItemContent(serverSettings.ConnectionString, recNo);
                if (text != "")
                {
                    DeliveryHistoryForm historyForm = new DeliveryHistoryForm();
                    try
                    {
                        // The history dialog is reused for message content, with only its title
                        // changed.
                        historyForm.Text = "Delivery Item Content";
                        historyForm.HistoryText = text;
                        historyForm.ShowDialog();
                    }
                    finally
                    {
                        historyForm.Dispose();
                    }
                }
                else
                    MessageBox.Show("Problems retrieving the text.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void importWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on the worker thread. AddToLog is handed to ImportManager as its log callback,
            // so it may be called from that thread.
            string path = (string)e.Argument;
            ImportManager importManager = new ImportManager(path, new UpdateLogDelegate(AddToLog));
            importManager.DoConversion();
        }

        private async void importWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in importWorker_DoWork is delivered here through e.Error rather
            // than escaping the worker.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                // On success, domains, the "_Default" group's users and the mailbags are reloaded
                // in turn, so the lists show the imported data.
                await FillDomainsAsync();
                domainsTreeView.ExpandAll();
                await FillUsersAndDistribListsAsync("_Default");
                await FillMailbagsAsync();
                MessageBox.Show("Import has completed", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private async void newDistributionListButtonClick(object sender, EventArgs e)
        {
            EditDistribListForm editDistribListForm = new EditDistribListForm(serverSettings.ConnectionString);
            try
            {
                // The new list is created in the group currently shown, and the users list is
                // reloaded only if the dialog returns OK.
                editDistribListForm.AddingNew(currentDomainGroup);
                if (editDistribListForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    await FillUsersAndDistribListsAsync(currentDomainGroup);
                }
            }
            finally
            {
                editDistribListForm.Dispose();
            }
        }

        bool ServerIsRunning()
        {
            // ServiceController caches its status, so Refresh is needed before reading Status.
            mailServiceController.Refresh();
            webServiceController.Refresh();
            // Returns true if either service is in any state other than Stopped, including start
            // and stop pending states.
            return mailServiceController.Status != System.ServiceProcess.ServiceControllerStatus.Stopped || webServiceController.Status != ServiceControllerStatus.Stopped;
        }
        
        /// <summary>
        /// Zips the SQLite database file named by the connection string's DataSource into a
        /// temporary archive, then moves it over the chosen file. tempZipFileName is shared with
        /// the completion handler so a cancelled run can delete the partial archive.
        /// </summary>
        private void ProcessBackup(string zipFileName)
        {
            string tempZipFileName = null;
            BackgroundWorker worker = new BackgroundWorker() { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            worker.DoWork += new DoWorkEventHandler(delegate (object o, DoWorkEventArgs args)
            {
                string inPath = new SqliteConnectionStringBuilder(serverSettings.SQLiteConnString).DataSource;
                
                // Create the zip
                string zipDirectory = Path.GetDirectoryName(inPath);
                worker.ReportProgress(100);
                // GetTempFileName creates an empty file. The archive is written next to it with
                // ".zip" appended, and the empty file is deleted afterwards.
                string outPath = Path.GetTempFileName();
                tempZipFileName = outPath + ".zip";
                BackgroundWorker localWorker = o as BackgroundWorker;
                // Only the database file is archived, stored by its bare name relative to its own
                // directory. The restore code looks the entry up by that same name.
                Archiver.ZipFile(outPath, new List<string> { Path.GetFileName(inPath) }, zipDirectory, localWorker);
                File.Delete(outPath);
                if (localWorker.CancellationPending)
                {
                    args.Cancel = true;
                    return;
                }
                // File.Move fails if the destination exists, so an existing backup at the chosen
                // path is deleted first.
                if (File.Exists(zipFileName))
                    File.Delete(zipFileName);
                worker.ReportProgress(60);
                File.Move(outPath + ".zip", zipFileName);
            });
            worker.ProgressChanged += new ProgressChangedEventHandler(delegate (object o, ProgressChangedEventArgs e)
            {
                // ProgressChanged is raised on the thread that started the worker, so dbcWaitForm
                // can be updated directly.
                dbcWaitForm.Progress = e.ProgressPercentage;
            });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate (object o, RunWorkerCompletedEventArgs args)
            {
                // A cancelled run deletes the temporary archive and ignores any error from the
                // delete. No message is shown.
                if (args.Cancelled)
                {
                    try
                    {
                        File.Delete(tempZipFileName);
                    }
                    catch { }
                }
                else
                {
                    if (args.Error != null)
                    {
                        MessageBox.Show(this, args.Error.Message, "Backup Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        MessageBox.Show(this, "Backup finished successfully", "Backup", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                // The wait form closes whatever the outcome.
                dbcWaitForm.Close();
            });
            // The wait form is created before RunWorkerAsync, so dbcWaitForm is set before any
            // progress event reaches the handler above.
            dbcWaitForm = new WaitForm(worker, this) { Status = "Performing backup..." };
            dbcWaitForm.Show();
            worker.RunWorkerAsync();
        }

        private void backupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Backup is refused while either service is running, so the database file is not
            // copied while it may be in use.
            if (ServerIsRunning())
            {
                MessageBox.Show("Please stop the server before performing backup", "Server is Running", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            saveBackupDlg.FileName = Properties.Settings.Default.BackupFileName;

            if (saveBackupDlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string fileName = saveBackupDlg.FileName;
                    // The chosen path is remembered and offered as the default for the next backup
                    // and restore.
                    Properties.Settings.Default.BackupFileName = fileName;
                    ProcessBackup(fileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Restores the database from a backup zip. The archive must contain an entry named like
        /// the database file. That entry is extracted to a temporary file and copied over the live
        /// database, and directory entries are created under the program path.
        /// </summary>
        private void ProcessRestore(string zipFileName)
        {
            BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true };
            worker.DoWork += new DoWorkEventHandler(delegate (object o, DoWorkEventArgs args)
            {
                int filesCount = Archiver.CountFiles(zipFileName);
                int i = 0;
                string dbFileName = new SqliteConnectionStringBuilder(serverSettings.SQLiteConnString).DataSource;

                using (FileStream fs = File.OpenRead (zipFileName))
                using (ZipArchive archive = new ZipArchive (fs, ZipArchiveMode.Read))
                {
                    // The missing-entry exception reaches the completion handler as args.Error and
                    // is shown there.
                    if (archive.GetEntry(Path.GetFileName(dbFileName)) == null)
                        throw new ApplicationException (Path.GetFileName(dbFileName) + " does not exist in the backup file");
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.EndsWith (@"\") || entry.Name.EndsWith ("/"))
                        {
                            Directory.CreateDirectory (Path.Combine (serverSettings.ProgramPath, entry.Name));
                        }
                        else if (entry.FullName == Path.GetFileName(dbFileName))
                        {
                            BackgroundWorker localWorker = o as BackgroundWorker;

                            string outPath = Path.GetTempFileName ();

                            entry.ExtractToFile (outPath, true);
                            // Extracting to a temporary file first means the live database is
                            // overwritten only by a fully extracted copy.
                            File.Copy (outPath, dbFileName, true);
                            File.Delete (outPath);
                            i++;

                            // Progress is the share of archive entries restored so far. For
                            // example, 1 restored entry out of 4 gives 25.
                            int progress = (int)(100.0 * i / filesCount);
                            worker.ReportProgress (progress);
                            if (localWorker.CancellationPending)
                            {
                                args.Cancel = true;
                                break;
                            }
                        }
                    }
                }
            });
            worker.ProgressChanged += new ProgressChangedEventHandler(delegate (object o, ProgressChangedEventArgs e)
            {
                dbcWaitForm.Progress = e.ProgressPercentage;
            });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate (object o, RunWorkerCompletedEventArgs args)
            {
                if (args.Cancelled == true)
                {

                }
                else if (args.Error != null)
                {
                    MessageBox.Show(args.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    MessageBox.Show("Restore finished successfully");
                    // When we are restoring using command line utility, we must kill the current process
                    // otherwise it will restore database, but we will be still using the old one.
                    if (System.Environment.CommandLine.Contains ("mailserverui.exe -restore:"))
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                dbcWaitForm.Close();
            });
            dbcWaitForm = new WaitForm(worker, this);
            // The cancel button is hidden because this worker is created without cancellation
            // support.
            dbcWaitForm.cancelButton.Visible = false;
            dbcWaitForm.Status = "Restoring data...";
            dbcWaitForm.Show();
            worker.RunWorkerAsync();
        }

        private void restoreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ServerIsRunning())
            {
                MessageBox.Show("Please stop the server before performing restore", "Server is Running", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            if (!String.IsNullOrEmpty (Properties.Settings.Default.BackupFileName))
            {
                // Starts browsing in the folder of the last backup when one is remembered.
                openBackupDlg.InitialDirectory = Path.GetDirectoryName (Properties.Settings.Default.BackupFileName);
            }
            openBackupDlg.FileName = Path.GetFileName (Properties.Settings.Default.BackupFileName);

			if (openBackupDlg.ShowDialog() == DialogResult.OK)
			{
				string fileName = openBackupDlg.FileName;
				Properties.Settings.Default.BackupFileName = fileName;
				ProcessRestore (fileName);
			}
		}

        private void databaseCommandToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SqlCommandForm form = new SqlCommandForm(serverSettings.ConnectionString);
            try
            {
                form.ShowDialog();
            }
            finally
            {
                form.Dispose();
            }
        }

        private void shrinkWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs the shrink on the worker thread so the UI stays responsive.
            Galranex.MailServer.Data.Mailboxes.ShrinkDatabase(serverSettings.ConnectionString);
        }

        private void shrinkWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The wait form is closed before any result message is shown, and the null check keeps
            // this safe if it was never created.
            if (waitForm != null)
            {
                waitForm.Dispose();
                waitForm = null;
            }

            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                MessageBox.Show("Operation has completed", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void shrinkDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("You are just about to shrink the database. It may take some time.\r\nAre you sure you want to proceed?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The worker starts before the wait form exists, which is why the completion
                // handler checks waitForm for null.
                shrinkWorker.RunWorkerAsync();
                waitForm = new SimpleWaitForm(this);
                waitForm.Message = "Shrinking the database";
                waitForm.Show();
            }
        }

        private void deleteOldUsersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteOldUsersForm form = new DeleteOldUsersForm();
            try
            {
                form.ShowDialog();
            }
            finally
            {
                form.Dispose();
            }
        }
    }
}
