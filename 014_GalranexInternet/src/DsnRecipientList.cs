using System;
using System.Collections.Generic;

namespace Galranex.Internet
{
    /// <summary>
    /// The recipients of a message with their DSN parameters. Its string form (queue and database) is the
    /// comma-separated list of DsnRecipient strings ("address|orcpt|notify").
    /// </summary>
    public class DsnRecipientList : List<DsnRecipient>
    {
        public void FromCommaString(string str)
        {
            Clear();
            if (string.IsNullOrEmpty(str)) return;
            foreach (string s in str.Split(','))
            {
                if (s.Trim() != "") Add(DsnRecipient.Parse(s));
            }
        }

        public override string ToString()
        {
            var list = new List<string>();
            foreach (DsnRecipient r in this) list.Add(r.ToString());
            return string.Join(",", list);
        }

        public IEnumerable<string> GetAddresses()
        {
            foreach (DsnRecipient r in this) yield return r.Address;
        }

        public string GetCommaSeparatedAddresses()
        {
            return string.Join(",", GetAddresses());
        }
    }
}
