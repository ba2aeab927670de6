/*
 * Handles the link labels that add, edit and delete entries in the anti-spam form's DNSBL, lockout
 * and cache lists, plus a shared delete for lists whose items hold IPPair records. Each
 * ListViewItem carries its record in Tag, and the handlers change that record's Status to Added,
 * Edited or Deleted. Deleting never removes an item from a list; it flags the record and restyles
 * the item. Add handlers build a fresh record, hand it to the matching edit dialog, and put it in
 * the list only when the dialog returns OK.
 */
using System;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;
using System.Windows.Forms;
using Galranex.MailServer.Interfaces;
using System.Drawing;

namespace MailServerUi
{
	public partial class AntiSpamForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// One handler can serve several lists: GetTargetListView picks the list from the clicked
		/// sender, and every selected item's Tag is then cast to IPPair, so a Tag of any other type
		/// throws.
		/// </summary>
		private void DeleteLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			ListView lv = GetTargetListView(sender);
			if (lv == null)
			{
				MessageBox.Show("Unable to pick up target ListView", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// An empty selection returns without a prompt.
			if (lv.SelectedItems.Count <= 0)
				return;

			// The prompt shows the selection count, so three selected items give "delete 3
			// entrie(s)?"; answering No changes nothing.
			if (DialogResult.Yes == MessageBox.Show(string.Format("Are you sure you want to delete {0} entrie(s)?", lv.SelectedItems.Count), "Deleting", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
			{
				foreach (ListViewItem lvi in lv.SelectedItems)
				{
					IPPair pair = (IPPair)lvi.Tag;
					// The item stays in the list; only its record's status changes, and
					// UpdateListViewItem restyles the item to match.
					pair.Status = DataStatus.Deleted;
					UpdateListViewItem(pair.Status, lvi);
				}
			}
		}

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			using (EditDnsblForm frm = new EditDnsblForm())
			{
				// The blank record is made before the dialog opens; if the dialog is cancelled it
				// is dropped and the list is untouched.
				DnsblRecord record = new DnsblRecord();
				frm.Record = record;
				if (DialogResult.OK == frm.ShowDialog())
				{
					// The status is set only after OK, so a cancelled dialog never leaves an Added
					// record.
					record.Status = DataStatus.Added;
					DnsblListView.Items.Add(MakeDnsblListViewItem(record));
				}
			}
		}

		private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if (DnsblListView.SelectedItems.Count == 0)
				return;

			using (EditDnsblForm frm = new EditDnsblForm())
			{
				// Only the first selected item is edited, even when several are selected.
				ListViewItem lvi = DnsblListView.SelectedItems[0];
				DnsblRecord record = lvi.Tag as DnsblRecord;

				frm.Record = record;
				if (DialogResult.OK == frm.ShowDialog())
				{
					record.Status = DataStatus.Edited;
					// After OK the item's font, text and status column are rebuilt from the
					// record's current values.
					lvi.Font = GetItemFont(DataStatus.Edited, lvi);
					lvi.Text = record.LookupDomain;
					// This expects the item to have at least two subitems, which the status column
					// fills.
					lvi.SubItems[1].Text = record.Enabled ? "Enabled" : "Disabled";
					DnsblListView.Invalidate();
				}
			}
		}

		private void linkLabel3_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if (DnsblListView.SelectedItems.Count <= 0)
				return;

			if (DialogResult.Yes == MessageBox.Show(string.Format("Are you sure you want to delete {0} entrie(s)?", DnsblListView.SelectedItems.Count), "Deleting", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
			{
				// Each selected record is flagged Deleted and restyled in place, and the list is
				// repainted.
				foreach (ListViewItem lvi in DnsblListView.SelectedItems)
				{
					DnsblRecord record = (DnsblRecord)lvi.Tag;
					record.Status = DataStatus.Deleted;
					lvi.Font = GetItemFont(DataStatus.Deleted, lvi);
					DnsblListView.Invalidate();
				}
			}
		}

		private void AddLockoutLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			using (EditLockoutForm frm = new EditLockoutForm())
			{
				LockoutRecord record = new LockoutRecord();
				frm.Record = record;
				if (DialogResult.OK == frm.ShowDialog())
				{
					record.Status = DataStatus.Added;
					LockoutListView.Items.Add(MakeLockoutListViewItem(record));
				}
			}
		}

		private void EditLockoutLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if (LockoutListView.SelectedItems.Count == 0)
				return;

			using (EditLockoutForm frm = new EditLockoutForm())
			{
				ListViewItem lvi = LockoutListView.SelectedItems[0];
				// The lockout edit follows the same steps as the DNSBL edit but shows the address
				// and the expiry time.
				LockoutRecord record = lvi.Tag as LockoutRecord;

				frm.Record = record;
				if (DialogResult.OK == frm.ShowDialog())
				{
					record.Status = DataStatus.Edited;
					lvi.Font = GetItemFont(DataStatus.Edited, lvi);
					lvi.Text = record.IPAddress;
					// "hh" is a 12-hour clock with "tt" for AM/PM, so 14:05:09 shows as 02:05:09
					// PM.
					lvi.SubItems[1].Text = record.Expires.ToString("dd MMM yyyy hh:mm:ss tt");
					LockoutListView.Invalidate();
				}
			}
		}

		private void DeleteLockoutLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if (LockoutListView.SelectedItems.Count <= 0)
				return;

			if (DialogResult.Yes == MessageBox.Show(string.Format("Are you sure you want to delete {0} entrie(s)?", LockoutListView.SelectedItems.Count), "Deleting", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
			{
				foreach (ListViewItem lvi in LockoutListView.SelectedItems)
				{
					LockoutRecord record = (LockoutRecord)lvi.Tag;
					record.Status = DataStatus.Deleted;
					lvi.Font = GetItemFont(DataStatus.Deleted, lvi);
					LockoutListView.Invalidate();
				}
			}
		}

		private void AddCacheLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			using (CacheForm frm = new CacheForm())
			{
				// The cache add uses CacheForm in the same way as the other add handlers.
				CacheRecord record = new CacheRecord();
				frm.Record = record;
				if (DialogResult.OK == frm.ShowDialog())
				{
					record.Status = DataStatus.Added;
					CacheListView.Items.Add(MakeCacheListViewItem(record));
				}
			}
		}

		private void EditCacheLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if (CacheListView.SelectedItems.Count == 0)
				return;

			using (CacheForm frm = new CacheForm())
			{
				ListViewItem lvi = CacheListView.SelectedItems[0];
				CacheRecord record = lvi.Tag as CacheRecord;

				frm.Record = record;
				if (DialogResult.OK == frm.ShowDialog())
				{
					record.Status = DataStatus.Edited;
					lvi.Font = GetItemFont(DataStatus.Edited, lvi);
					lvi.Text = record.Address;
					// CacheResultText turns the record's Result into the text for the second
					// column; the third column shows the expiry.
					lvi.SubItems[1].Text = CacheResultText(record.Result);
					lvi.SubItems[2].Text = record.Expires.ToString("dd MMM yyyy hh:mm:ss tt");
					CacheListView.Invalidate();
				}
			}
		}

		private void DeleteCacheLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// As with the other lists, an empty selection returns before the confirmation prompt.
			if (CacheListView.SelectedItems.Count <= 0)
				return;

			if (DialogResult.Yes == MessageBox.Show(string.Format("Are you sure you want to delete {0} entrie(s)?", CacheListView.SelectedItems.Count), "Deleting", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
			{
				foreach (ListViewItem lvi in CacheListView.SelectedItems)
				{
					CacheRecord record = (CacheRecord)lvi.Tag;
					record.Status = DataStatus.Deleted;
					lvi.Font = GetItemFont(DataStatus.Deleted, lvi);
					CacheListView.Invalidate();
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// disposing is true only on an explicit Dispose call, so the form's components are
			// released then and not during finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// The base Form cleanup runs whether or not disposing is true.
			base.Dispose( disposing );
		}
	}
}
