using System;
using System.Collections.Generic;
using System.Text;

namespace Galranex.Internet
{
    /// <summary>
    /// A list of mailboxes, as in the To, Cc and Bcc header fields.
    /// </summary>
    [Serializable]
    public class EmailAddresses : List<EmailAddress>
    {
        public void SortByEmails()
        {
            Sort(new EmailAddressComparer());
        }

        /// <summary>
        /// Adds the mailboxes of a list such as "A &lt;a@x&gt;, "B, C" &lt;b@y&gt;; c@z" (separators inside quotes,
        /// angle brackets or comments do not split).
        /// </summary>
        public void Parse(string str)
        {
            if (string.IsNullOrEmpty(str)) return;
            var current = new StringBuilder();
            bool quoted = false;
            int angle = 0, comment = 0;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (c == '\\' && quoted && i + 1 < str.Length)
                {
                    current.Append(c).Append(str[++i]);
                    continue;
                }
                if (c == '"') quoted = !quoted;
                else if (!quoted)
                {
                    if (c == '<') angle++;
                    else if (c == '>' && angle > 0) angle--;
                    else if (c == '(') comment++;
                    else if (c == ')' && comment > 0) comment--;
                    else if ((c == ',' || c == ';') && angle == 0 && comment == 0)
                    {
                        AddParsed(current.ToString());
                        current.Clear();
                        continue;
                    }
                }
                current.Append(c);
            }
            AddParsed(current.ToString());
        }

        private void AddParsed(string s)
        {
            if (s.Trim() == "") return;
            var address = new EmailAddress(s);
            if (address.Email != "") Add(address);
        }

        public override string ToString()
        {
            var list = new List<string>();
            foreach (EmailAddress a in this) list.Add(a.ToString());
            return string.Join(", ", list);
        }
    }
}
