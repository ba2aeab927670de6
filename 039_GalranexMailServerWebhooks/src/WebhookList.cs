/*
 * Keeps webhook records in a List and mirrors them to an XML file beside
 * XmlServerSettings.SettingsFileName. The constructor reads the file if present, callers edit the
 * list directly, and SaveToFile rewrites the whole file from the current contents.
 */
using Galranex.MailServer.Settings;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Galranex.MailServer.Webhooks
{
    public class WebhookRecord
    {
        public string Url { get; set; } = "";
        public bool Enabled { get; set; } = false;
    }

    /// <summary>
    /// The webhook URLs, kept in Webhooks.xml in the data folder; a new list reads the file.
    /// </summary>
    public class WebhookList : List<WebhookRecord>
    {
        public static string FileName => Path.Combine(Path.GetDirectoryName(XmlServerSettings.SettingsFileName), "Webhooks.xml");

        public WebhookList()
        {
            // A missing file leaves the list empty; a malformed one makes doc.Load throw
            // XmlException out of the constructor.
            if (!File.Exists(FileName)) return;
            var doc = new XmlDocument();
            // A null resolver stops loading from fetching external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(FileName);
            foreach (XmlNode node in doc.SelectNodes("Webhooks/Webhook"))
            {
                var record = new WebhookRecord();
                record.Url = node.SelectSingleNode("Url")?.InnerText ?? "";
                // Only the text "true", in any letter case, enables a record; "1", "yes" or a
                // missing Enabled element all read as false.
                record.Enabled = node.SelectSingleNode("Enabled")?.InnerText.ToLower() == "true";
                Add(record);
            }
        }

        public void SaveToFile()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Webhooks");
            doc.AppendChild(root);
            foreach (WebhookRecord record in this)
            {
                XmlElement item = doc.CreateElement("Webhook");
                XmlElement url = doc.CreateElement("Url");
                url.InnerText = record.Url;
                XmlElement enabled = doc.CreateElement("Enabled");
                enabled.InnerText = record.Enabled ? "true" : "false";
                item.AppendChild(url);
                item.AppendChild(enabled);
                root.AppendChild(item);
            }
            doc.Save(FileName);
        }

        /// <summary>True when at least one webhook is enabled</summary>
        public bool WebhooksActive()
        {
            // An enabled record with an empty Url does not count.
            return Exists(r => r.Enabled && !string.IsNullOrEmpty(r.Url));
        }
    }
}
