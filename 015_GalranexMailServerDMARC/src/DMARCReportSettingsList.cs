/*
 * Keeps per-domain report settings (Uid, domain, organization name and contact e-mail) in memory
 * and in an XML file under the common application data folder. The constructor loads the file
 * straight away. Load then matches it against the server's domain list, adding entries for new
 * domains and dropping entries for domains that are gone. Every method that changes the list
 * writes the whole list back through Save, so the file follows memory after each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Galranex.MailServer.Data;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Utils;

namespace Galranex.MailServer.DMARC
{
    public class DMARCReportSettingsList : List<DMARCReportSettings>
    {
       
        private readonly string fileName;
        
        public DMARCReportSettingsList()
        {
            fileName = Path.Combine(Environment.GetFolderPath
                (Environment.SpecialFolder.CommonApplicationData), "GalraNex", "MailServer.Net", "dmarcrs.xml");
            Load();
        }

        /// <summary>
        /// This is an overload next to List.IndexOf(T). It does a linear, case-insensitive search
        /// by domain and returns the first match, or -1.
        /// </summary>
        public int IndexOf(string domain)
        {
            for (int i = 0; i < Count; i++)
            {
                if (string.Compare(domain, this[i].Domain, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        
        private int IndexOfByUid(string uid)
        {
            for (int i = 0; i < Count; i++)
            {
                if (string.Compare(uid, this[i].Uid, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Hides List.Add with new, so it applies only when called through this type. It rejects a
        /// domain already present in any letter case, stores the domain lowercased and saves at
        /// once. Load also adds through here, so a file listing one domain twice makes the
        /// constructor throw.
        /// </summary>
        public new void Add (DMARCReportSettings settings)
        {
            if (IndexOf(settings.Domain) > -1)
            {
                throw new Exception("Record for domain name " + settings.Domain + " already exists.");
            }
            settings.Domain = settings.Domain.ToLower();
            base.Add(settings);
            Save();
        }

        /// <summary>
        /// Never returns null. An unknown domain gets a fresh settings object carrying only that
        /// domain, which is neither added to the list nor saved.
        /// </summary>
        public DMARCReportSettings GetReportSettings(string domain)
        {
            int i = IndexOf(domain);
            if (i == -1)
            {
                return new DMARCReportSettings
                {
                    Domain = domain
                };
            }
            else
            {
                return this[i];
            }
        }
        
        /// <summary>
        /// Finds the entry by Uid rather than by domain, so the domain of an entry can be changed
        /// here. Only Domain, lowercased, plus OrgName and Email are copied over.
        /// </summary>
        public void Update (DMARCReportSettings settings)
        {
            int i = IndexOfByUid(settings.Uid);
            if (i == -1)
            {
                throw new Exception("Record not found (" + settings.Uid + ").");
            }
            this[i].Domain = settings.Domain.ToLower();
            this[i].OrgName = settings.OrgName;
            this[i].Email = settings.Email;
            Save();
        }

        public void DeleteByUid (string uid)
        {
            int i = IndexOfByUid(uid);
            if (i == -1)
            {
                throw new Exception("Record not found (" + uid + ").");
            }
            RemoveAt(i);
            Save();
        }
        public void Delete(string domain)
        { 
            int i = IndexOf(domain);
            if (i == -1)
            {
                throw new Exception("Record not found (" + domain + ").");
            }
            RemoveAt(i);
            Save();
        }
        /// <summary>
        /// Rewrites the whole file each time: a DMARCRecordSettings root with one Item per entry,
        /// each holding Uid, Domain in lowercase, OrgName and Email.
        /// </summary>
        public void Save()
        {
            var xmlWriterSettings = new XmlWriterSettings {Indent = true, IndentChars = ("    ")};
            using (XmlWriter writer = XmlWriter.Create (fileName, xmlWriterSettings))
            {
                writer.WriteStartElement("DMARCRecordSettings");
                foreach(DMARCReportSettings item in this)
                {
                    writer.WriteStartElement("Item");
                    writer.WriteElementString("Uid", item.Uid);
                    writer.WriteElementString("Domain", item.Domain.ToLower());
                    writer.WriteElementString("OrgName", item.OrgName);
                    writer.WriteElementString("Email", item.Email);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Clears the list first, then reads the file if it exists, leaving any missing child
        /// element at its default. With no file, the list is built entirely from the domain list
        /// below.
        /// </summary>
        public void Load()
        {
            Clear();
            if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                XmlNode main = doc.SelectSingleNode("DMARCRecordSettings");
                foreach (XmlNode node in main.ChildNodes)
                {
                    DMARCReportSettings item = new DMARCReportSettings();
                    XmlNode item2 = node.SelectSingleNode("Uid");
                    if (item2 != null)
                    {
                        item.Uid = item2.InnerText;
                    }
                    item2 = node.SelectSingleNode("Domain");
                    if (item2 != null)
                    {
                        item.Domain = item2.InnerText;
                    }
                    item2 = node.SelectSingleNode("OrgName");
                    if (item2 != null)
                    {
                        item.OrgName = item2.InnerText;
                    }
                    item2 = node.SelectSingleNode("Email");
                    if (item2 != null)
                    {
                        item.Email = item2.InnerText;
                    }
                    Add(item);
                }
            }
            //==== check that all domains are present
            bool dirty = false;
            // Matches the list against the domain list read from the database, comparing
            // case-insensitively. It adds a blank entry for each missing domain and removes
            // entries whose domain is no longer listed, and saves again only if either happened.
            XmlServerSettings serverSettings = new XmlServerSettings(true);
            List<string> domainList = DomainsAndGroups.GetDomainList(serverSettings.ConnectionString);

            foreach (string d in domainList)
            {
                if (IndexOf(d) == -1)
                {
                    Add(new DMARCReportSettings { Domain = d });
                    dirty = true;
                }
            }
            // Removals are gathered first and applied after the loop, because removing from a
            // List<T> while enumerating it throws InvalidOperationException.
            List<DMARCReportSettings> toDelete = new List<DMARCReportSettings>();

            foreach (DMARCReportSettings l in this)
            {
                if (domainList.FindIndex(x => string.Compare(x, l.Domain, true) == 0) == -1)
                {
                    toDelete.Add(l);
                    dirty = true;
                }
            }
            foreach (DMARCReportSettings l in toDelete)
            {
                Remove(l);
            }
            if (dirty)
            {
                Save();
            }
        }

        

    }
}
