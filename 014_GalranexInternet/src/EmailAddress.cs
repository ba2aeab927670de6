/*
 * Holds a display name and an e-mail address and converts between them and their one-line text
 * form: Parse splits text into Name and Email, and ToString joins them back, quoting the name when
 * it needs quoting.
 */
using System;
using System.Text;

namespace Galranex.Internet
{
    /// <summary>
    /// One mailbox: a display name and an e-mail address ("Name &lt;user@domain&gt;").
    /// </summary>
    [Serializable]
    public class EmailAddress
    {
        public string Name { get; set; } = "";

        public string Email { get; set; } = "";

        public EmailAddress()
        {
        }

        public EmailAddress(string str)
        {
            Parse(str);
        }

        public EmailAddress(string name, string email)
        {
            Name = name ?? "";
            Email = email ?? "";
        }

        /// <summary>
        /// Parses "Name &lt;user@domain&gt;", "&lt;user@domain&gt;", "user@domain" or "user@domain (Name)".
        /// </summary>
        public void Parse(string str)
        {
            Name = "";
            Email = "";
            if (str == null) return;
            str = str.Trim();
            // The last '<' is taken, so "\"Doe, J\" <j@x>" gives Email "j@x" and, after Unquote,
            // Name "Doe, J".
            int lt = str.LastIndexOf('<');
            int gt = lt > -1 ? str.IndexOf('>', lt) : -1;
            if (lt > -1 && gt > lt)
            {
                Email = str.Substring(lt + 1, gt - lt - 1).Trim();
                Name = Unquote(str.Substring(0, lt).Trim());
            }
            else
            {
                // Comment form: "u@x (Ann)" gives Email "u@x" and Name "Ann"; text matching no
                // form is taken whole as the address.
                int p = str.IndexOf('(');
                int q = p > -1 ? str.LastIndexOf(')') : -1;
                if (p > -1 && q > p)
                {
                    Name = str.Substring(p + 1, q - p - 1).Trim();
                    Email = str.Substring(0, p).Trim();
                }
                else Email = str;
            }
        }

        private static string Unquote(string s)
        {
            // Strips quotes only when both ends are quotes, then undoes the \" and \\ escapes.
            if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"')
                s = s.Substring(1, s.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
            return s;
        }

        public override string ToString()
        {
            if (Name == "") return Email;
            string name = Name;
            // Names with special characters are quoted and escaped, e.g. Doe, J becomes "\"Doe,
            // J\" <j@x>"; names starting with "=?" are left as they are.
            if (name.IndexOfAny("\",;:<>@()[]\\".ToCharArray()) > -1 && !name.StartsWith("=?"))
                name = "\"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            return name + " <" + Email + ">";
        }
    }
}
