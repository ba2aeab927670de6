/*
 * Sorts list view rows for an archive list. Column 0 is compared as dates parsed from each row's
 * text. Any other column is compared as the text of that subitem. The direction flag flips the
 * sign of the result. The default constructor sorts column 0 in ascending order.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace MailServerUi
{
    public class ArchiverListViewItemComparer : IComparer
    {
        private int col;
        private bool ascending;
        public ArchiverListViewItemComparer()
        {
            col=0;
            ascending = true;
        }

        public ArchiverListViewItemComparer(int col, bool ascending)
        {
            this.col=col;
            this.ascending = ascending;
        }

        public int Compare(object x1, object x2)
        {
            ListViewItem item1 = (ListViewItem)x1;
            ListViewItem item2 = (ListViewItem)x2;
            
            // Column 0 reads the item's own Text through Convert.ToDateTime, so a row whose text
            // isn't a date throws FormatException during the sort.
            if (col == 0)
            {
                DateTime d = Convert.ToDateTime(item1.Text);
                DateTime d2 = Convert.ToDateTime(item2.Text);

                int c = System.DateTime.Compare(d, d2);
                if (ascending)
                    return c;
                else
                    return (-c);
            }
            else
            {
                string s1 = item1.SubItems[col].ToString();
                string s2 = item2.SubItems[col].ToString();
                int c = String.Compare(s1, s2);

                if (ascending)
                    return c;
                else
                    return (-c);
            }            
        }
    }
}
