/*
 * Turns IMAP-style message sets such as "1:3,5,*" into either a SQL WHERE fragment over the uid
 * column or a plain list of numbers. Both methods split on commas, read each piece as a from:to
 * range or a single number, resolve "*" against maxNumber and clamp range ends to it. Any failure
 * is rethrown as one generic exception.
 */
using Galranex.MailServer.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Galranex.Imap
{
    public static class SequenceParser
    {
        /// <summary>
        /// Each piece adds an " OR (...)" clause, and the leading OR is cut at the end. For
        /// example, "1:3,5" with maxNumber 10 and no items gives "(uid BETWEEN 1 AND 3) OR
        /// (uid=5)".
        /// </summary>
        public static string SequenceToSql(string sequence, long maxNumber, List<ImapItem> imapItems)
        {
            try
            {
                StringBuilder sqlWhere = new StringBuilder();
                string[] sequences = sequence.Split(',');
                foreach (string tmp in sequences)
                {
                    string currentSequence = tmp.Trim();
                    if (currentSequence.IndexOf(':') > -1)
                    {
                        string[] fromTo = currentSequence.Split(':');
                        long from = 0;
                        long to = 0;
                        if (fromTo[0].Trim() == "*")
                        {
                            // A "*" at the start of a range gives 0, not maxNumber.
                            from = 0;
                        }
                        else
                        {
                            from = Convert.ToInt64(fromTo[0].Trim());
                        }

                        if (fromTo[1].Trim() == "*")
                        {
                            to = maxNumber;
                        }
                        else
                        {
                            to = Convert.ToInt64(fromTo[1].Trim());
                        }

                        // Only the upper end is clamped, so "1:50" with maxNumber 10 becomes 1 to
                        // 10.
                        if (to > maxNumber)
                            to = maxNumber;

                        // Numbers are 1-based positions into imapItems and are replaced by that
                        // item's RecNo. An upper end equal to maxNumber takes the last item
                        // instead: with 4 items and maxNumber 4, "2:*" becomes items[1].RecNo to
                        // items[3].RecNo.
                        if (imapItems != null && imapItems.Count > 0)
                        {
                            from = imapItems[(int)from -1].RecNo;
                            if (to < maxNumber)
                                to = imapItems[(int)to - 1].RecNo;
                            else
                                to = imapItems[imapItems.Count-1].RecNo;
                        }

                        sqlWhere.Append(string.Format(" OR (uid BETWEEN {0} AND {1})", from, to));
                    }
                    else
                    {
                        long current = currentSequence == "*" ? maxNumber : Convert.ToInt64(currentSequence);
                        // Only a null list skips the mapping here. An index outside the list ends
                        // in the generic exception below.
                        if (imapItems != null)
                        {
                            current = imapItems[(int)current - 1].RecNo;
                        }
                        sqlWhere.Append(string.Format(" OR (uid={0})", current));
                    }
                }

                string result = sqlWhere.ToString().Trim();
                // Once trimmed, the first clause starts with "OR ", which is removed so the
                // fragment begins with a clause.
                if (result.StartsWith("OR "))
                    result = result.Substring(3).Trim();

                return result;
            }
            catch
            {
                // Every parse, conversion or index error ends up with this one message.
                throw new Exception("Error parsing the sequence");
            }
        }

        /// <summary>
        /// Expands the same syntax in input order, with no sorting, no removal of duplicates and no
        /// ImapItem mapping. For example, "2:4,7,3" with maxNumber 10 gives 2, 3, 4, 7, 3.
        /// </summary>
        public static List<long> GetNumbersFromSequence(string sequence, long maxNumber)
        {
            try
            {
                List<long> numbers = new List<long>();
                string[] sequences = sequence.Split(',');
                foreach (string tmp in sequences)
                {
                    string currentSequence = tmp.Trim();
                    if (currentSequence.IndexOf(':') > -1)
                    {
                        string[] fromTo = currentSequence.Split(':');
                        long from = 0;
                        long to = 0;
                        if (fromTo[0].Trim() == "*")
                        {
                            from = 0;
                        }
                        else
                        {
                            from = Convert.ToInt64(fromTo[0].Trim());
                        }

                        if (fromTo[1].Trim() == "*")
                        {
                            to = maxNumber;
                        }
                        else
                        {
                            to = Convert.ToInt64(fromTo[1].Trim());
                        }

                        if (to > maxNumber)
                            to = maxNumber;

                        // If the start is greater than the clamped end, this adds nothing.
                        for (long x = from; x <= to; x++)
                        {
                            numbers.Add(x);
                        }

                    }
                    else
                    {
                        // A lone number is not clamped, so "50" stays 50 even when maxNumber is
                        // 10.
                        long current = currentSequence == "*" ? maxNumber : Convert.ToInt64(currentSequence);
                        numbers.Add(current);
                    }
                }

                return numbers;
            }
            catch
            {
                throw new Exception("Error parsing the sequence");
            }
        }
    }
}
