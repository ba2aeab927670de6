/*
 * Persists the public switches, Timeout and Log to an XML file beside the server settings file.
 * Construction calls Load, which sets each property whose element is present, and Save writes
 * every property back. Both walk the public instance properties by reflection, so element names
 * equal property names and a new property is persisted with no further code.
 */
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Galranex.MailServer.Webhooks
{
    /// <summary>
    /// Which events are posted to the webhooks, kept in WebhookOptions.xml in the data folder.
    /// </summary>
    public class WebhookOptions : IWebhookOptions
    {
        public static string FileName => Path.Combine(Path.GetDirectoryName(XmlServerSettings.SettingsFileName), "WebhookOptions.xml");

        public bool ServerStart { get; set; }
        public bool ServerStop { get; set; }
        public bool SmtpConnect { get; set; }
        public bool SmtpDisconnect { get; set; }
        public bool SmtpLogin { get; set; }
        public bool SmtpLogout { get; set; }
        public bool SmtpRelay { get; set; }
        public bool IncludeBody { get; set; }
        public bool ImapConnect { get; set; }
        public bool ImapDisconnect { get; set; }
        public bool ImapLogin { get; set; }
        public bool ImapLogout { get; set; }
        public bool Pop3Connect { get; set; }
        public bool Pop3Disconnect { get; set; }
        public bool Pop3Login { get; set; }
        public bool Pop3Logout { get; set; }
        /// <summary>Milliseconds to wait for a webhook's reply (WebhooksForm: "Timeout (msec)", 200..20000)</summary>
        public int Timeout { get; set; } = 1000;
        public bool Log { get; set; }

        public WebhookOptions()
        {
            Load();
        }

        public void Load()
        {
            if (!File.Exists(FileName)) return;
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(FileName);
            XmlNode root = doc.SelectSingleNode("WebhookOptions");
            if (root == null) return;
            // BindingFlags.Instance leaves out the static FileName, so only option properties are
            // read.
            foreach (PropertyInfo property in typeof(WebhookOptions).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                XmlNode node = root.SelectSingleNode(property.Name);
                // ChangeType with the invariant culture accepts "True" or "false" in any case and
                // plain digits; other text throws FormatException out of Load, after properties
                // already visited were set. Absent elements leave their property unchanged, so a
                // later Load does not reset them.
                if (node != null && property.CanWrite)
                    property.SetValue(this, Convert.ChangeType(node.InnerText, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public void Save()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("WebhookOptions");
            doc.AppendChild(root);
            foreach (PropertyInfo property in typeof(WebhookOptions).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                XmlElement element = doc.CreateElement(property.Name);
                // Bools are written as "True" or "False" and Timeout as plain digits, forms Load
                // reads back.
                element.InnerText = Convert.ToString(property.GetValue(this), System.Globalization.CultureInfo.InvariantCulture);
                root.AppendChild(element);
            }
            // Overwrites the whole file, so elements without a matching property are dropped.
            doc.Save(FileName);
        }
    }
}
