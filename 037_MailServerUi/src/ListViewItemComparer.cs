/*
 * Orders list view rows by one column, chosen at construction, and compares that column's text as
 * an integer, a trimmed case-insensitive string, a timestamp or a byte size, depending on its
 * index. The column and direction are fixed per instance, so each new sort needs a new comparer.
 * Any comparison that throws reports the two rows as equal.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace MailServerUi
{
    /// <summary>
    /// Class implementing the IComparer interface for
    /// sorting items in a list view.
    /// </summary>
    class ListViewItemComparer : IComparer
    {
        /// <summary>
        /// Zero-based subitem index; only 0 to 5 have cases, and any other value leaves every pair
        /// equal.
        /// </summary>
        private readonly int col;
        /// <summary>
        /// Only Descending changes the result; Ascending and None both keep ascending order.
        /// </summary>
        private readonly SortOrder sortOrder;
        
        public ListViewItemComparer(int col, SortOrder sortOrder) 
        {
            this.col = col;   
            this.sortOrder = sortOrder;
        }

        public int Compare(Object item1, Object item2)
        {
            try
            {
                var item01 = (ListViewItem)item1;
                var item02 = (ListViewItem)item2;
                
                int intCoparingResult = 0;

                // Sort the items in the correct column according
                // to the type of data it holds.
                switch (col)
                {
                    case 0:
                        // Column 0 must hold integer text; a blank or non-numeric cell throws, and
                        // the pair counts as equal.
                        int i1 = Convert.ToInt32(item01.SubItems[0].Text);
                        int i2 = Convert.ToInt32(item02.SubItems[0].Text);
                        intCoparingResult = i1 - i2;
                        break;
                    case 1:
                        {
                            string addr1 = item01.SubItems[1].Text.Trim();
                            string addr2 = item02.SubItems[1].Text.Trim();
                            // Trimming and ignoring case make " Abc" and "abc" tie.
                            intCoparingResult = string.Compare(addr1, addr2, true);
                            break;
                        }
                    case 2:
                        {
                            string hostname1 = item01.SubItems[2].Text.Trim();
                            string hostname2 = item02.SubItems[2].Text.Trim();
                            intCoparingResult = string.Compare(hostname1, hostname2, true);
                            break;
                        }
                    case 3:
                        {
                            string ip1 = item01.SubItems[3].Text.Trim();
                            string ip2 = item02.SubItems[3].Text.Trim();
                            intCoparingResult = string.Compare(ip1, ip2, true);
                            break;
                        }
                    case 4:
                        {
                            // Parsing with this exact pattern under the current culture gives
                            // chronological order instead of month-name text order.
                            DateTime dt1 = DateTime.ParseExact(item01.SubItems[4].Text, "MMM dd yy, HH:mm:ss", null);
                            DateTime dt2 = DateTime.ParseExact(item02.SubItems[4].Text, "MMM dd yy, HH:mm:ss", null);
                            intCoparingResult = DateTime.Compare(dt1, dt2);
                            break;
                        }
                    case 5:
                        {
                            int b1 = GetBytes(item01.SubItems[5].Text);
                            int b2 = GetBytes(item02.SubItems[5].Text);
                            intCoparingResult = b1 - b2;
                            break;
                        }
                }

                // Negating after the switch reverses every column's order in one place.
                if (sortOrder == SortOrder.Descending)
                    intCoparingResult = -intCoparingResult;

                return intCoparingResult;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Text before the first lowercase "k" is multiplied by 1024, so "3kb" gives 3072.
        /// Otherwise, text before the first "b" is taken as bytes, so "512b" gives 512. Text with
        /// neither letter is parsed whole.
        /// </summary>
        int GetBytes(string str)
        {
            int i = str.IndexOf("k");
            if (i > -1)
            {
                str = str.Substring(0, i);
                int val = Convert.ToInt32(str);
                return 1024 * val;
            }

            i = str.IndexOf("b");
            if (i > -1)
            {
                str = str.Substring(0, i);
                int val = Convert.ToInt32(str);
                return val;
            }

            return Convert.ToInt32(str);
        }
    }
}
