using System.Collections.Generic;

namespace Galranex.MailServer.Spf
{
    /// <summary>
    /// The SPF record of a domain split into its mechanisms and modifiers (name=value terms).
    /// </summary>
    public class SpfRecord
    {
        public string Domain { get; set; } = "";
        public string Text { get; set; } = "";
        public List<string> Mechanisms { get; } = new List<string>();
        public List<string> Modifiers { get; } = new List<string>();

        public static SpfRecord Parse(string domain, string text)
        {
            SpfRecord record = new SpfRecord { Domain = domain, Text = text ?? "" };
            foreach (string field in record.Text.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (field.ToLower() == "v=spf1")
                    continue;
                if (field.IndexOf('=') > -1)
                    record.Modifiers.Add(field.Trim());
                else
                    record.Mechanisms.Add(field.Trim());
            }
            return record;
        }
    }
}
