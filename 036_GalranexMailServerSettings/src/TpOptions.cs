/*
 * Reads two options, an on/off flag and a header name, from ThinkPuddle.xml in the server's
 * program folder, and can rewrite that file with fixed values. The constructor gets the folder
 * from an XmlServerSettings. It then copies the Settings/Use and Settings/PriorityHeader element
 * texts over the field defaults, but only when the file and those elements exist.
 */
using System;
using System.Xml;
using Galranex.MailServer.Interfaces;

namespace Galranex.MailServer.Settings
{
    public class TpOptions : ITpOptions
    {
        /// <summary>
        /// This is built with default auto-save. Reading ProgramPath can therefore rewrite the
        /// server settings file if the stored path lacks a trailing slash.
        /// </summary>
        private readonly IServerSettings serverSettings = new XmlServerSettings();

        private bool use = false;
        public bool Use
        {
            get { return use; }
            set { use = value; }
        }

        private string priorityHeader = "X-Priority";
        public string PriorityHeader
        {
            get { return priorityHeader; }
            set { priorityHeader = value; }
        }

        public TpOptions()
        {
            // If ProgramPath is empty, only the bare file name is left, and it resolves against
            // the process's current directory.
            var fileName = System.IO.Path.Combine(serverSettings.ProgramPath, "ThinkPuddle.xml");
            if (System.IO.File.Exists(fileName))
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(fileName);
                var tpNode = doc.SelectSingleNode("Settings");
                if (tpNode != null)
                {
                    XmlNode node = null;

                    node = tpNode.SelectSingleNode("Use");
                    if (node != null)
                        use = Convert.ToBoolean(node.InnerText);

                    node = tpNode.SelectSingleNode("PriorityHeader");
                    if (node != null)
                        priorityHeader = Convert.ToString(node.InnerText).Trim();
                }
            }
        }

        public void CreateXmlFile()
        {
            use = true;
            priorityHeader = "X-My-Priority";

            var fileName = System.IO.Path.Combine(serverSettings.ProgramPath, "ThinkPuddle.xml");
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            using (var writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartElement("Settings");
                writer.WriteAttributeString("version", "1.0");

                writer.WriteElementString("Use", use.ToString());
                writer.WriteElementString("PriorityHeader", priorityHeader);

                writer.WriteEndElement();
            }
        }
    }

}
