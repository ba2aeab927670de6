/*
 * Holds per-mailbag user name and password records in a list that is saved to and loaded from an
 * indented XML file. Each record is stored as an AuthRecord element under a MailbagAuthRecords
 * root. Lookup by mailbag is case-insensitive and returns the first match.
 */
using System.IO;
using System.Collections.Generic;
using System.Xml;

namespace Galranex.MailServer.Data
{
    /// <summary>
    /// Mailbag starts as "", while UserName and Password start as null until set or loaded.
    /// </summary>
    public class MailbagAuthRec
    {
        public string Mailbag { get; set; } = "";
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class MailbagAuthRecs : List<MailbagAuthRec>
    {
        public void Save(string fileName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";

            using (XmlWriter w = XmlWriter.Create(fileName, settings))
            {
                w.WriteStartElement("MailbagAuthRecords");

                foreach (MailbagAuthRec rec in this)
                {
                    w.WriteStartElement("AuthRecord");

                    w.WriteElementString("Mailbag", rec.Mailbag);
                    w.WriteElementString("UserName", rec.UserName);
                    // A null value is written as an empty element, so after a reload it comes back
                    // as "" instead of null.
                    w.WriteElementString("Password", rec.Password);

                    w.WriteEndElement();
                }

                w.WriteEndElement();
            }
        }

        public void Load(string fileName)
        {
            // Clearing first means a missing file leaves the list empty instead of keeping old
            // records.
            Clear();

            if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();
                // Without a resolver, external DTDs and entities in the file are not fetched.
                doc.XmlResolver = null;
                doc.Load(fileName);

                // If the root element has another name the list stays empty.
                XmlNode lists = doc.SelectSingleNode("MailbagAuthRecords");

                if (lists != null)
                {
                    // Any child node of the root yields a record, whatever its name; child
                    // elements it lacks keep their defaults.
                    foreach (XmlNode list in lists.ChildNodes)
                    {
                        MailbagAuthRec rec = new MailbagAuthRec();

                        XmlNode node = list.SelectSingleNode("Mailbag");
                        if (node != null)
                            rec.Mailbag = node.InnerText;

                        node = list.SelectSingleNode("UserName");
                        if (node != null)
                            rec.UserName = node.InnerText;

                        node = list.SelectSingleNode("Password");
                        if (node != null)
                            rec.Password = node.InnerText;

                        Add(rec);
                    }
                }
            }
        }

        public MailbagAuthRec GetMailbagAuthRec(string mailbag)
        {
            foreach (MailbagAuthRec rec in this)
            {
                // The third argument makes the match case-insensitive, so "Sales" finds a record
                // stored as "sales"; null is returned when nothing matches.
                if (string.Compare(rec.Mailbag, mailbag, true) == 0)
                    return rec;
            }

            return null;
        }
    }
}
