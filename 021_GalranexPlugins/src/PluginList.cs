/*
 * Loads and saves a list of plugin registrations as an XML file. Load clears the list first, so a
 * missing file leaves it empty rather than keeping stale entries. Each child of the root Plugins
 * element becomes one PluginItem, and a missing field defaults to an empty string or false. Save
 * writes the same shape: a Plugins root with a version attribute and one Item element per entry.
 * The flags are written as text that Load parses back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Galranex.Plugins
{
    public class PluginList : List<PluginItem>
    {
        #region Public Methods

        public void Load(string fileName)
        {
            Clear();

            if (!File.Exists(fileName))
                return;

            XmlDocument doc = new XmlDocument();
            // With no resolver, the document does not fetch external resources such as DTDs or
            // entities that the file references.
            doc.XmlResolver = null;
            doc.Load(fileName);

            // The root element must be named Plugins. Otherwise root is null and the next line
            // throws NullReferenceException.
            XmlNode root = doc.SelectSingleNode("Plugins");
            XmlNodeList childs = root.ChildNodes;
            // Each child node becomes an item whatever its element name, so the Item name that
            // Save writes is never checked.
            foreach (XmlNode node in childs)
            {
                XmlNode child = null;
                string assemblyName = "";
                string typeName = "";
                string description = "";
                bool disabled = false;
                bool doNotCallIfTrusted = false;

                child = node.SelectSingleNode("AssemblyName");
                if(child!=null)
                    assemblyName = child.InnerText;
                child = node.SelectSingleNode("TypeName");
                if(child != null)
                    typeName = child.InnerText;
                child = node.SelectSingleNode("Description");
                if(child != null)
                    description = child.InnerText;
                child = node.SelectSingleNode("Disabled");
                // Convert.ToBoolean accepts only true or false, ignoring case and surrounding
                // whitespace. Other text such as 1 throws FormatException, which ends the load
                // with the items read so far still in the list.
                if(child != null)
                    disabled = Convert.ToBoolean(child.InnerText);
                child = node.SelectSingleNode("DoNotCallIfTrusted");
                if(child != null)
                    doNotCallIfTrusted = Convert.ToBoolean(child.InnerText);
                PluginItem item = new PluginItem(assemblyName, typeName, description, disabled, doNotCallIfTrusted);
                this.Add(item);
            }
        }

        public void Save(string fileName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            // XmlWriter.Create replaces an existing file. The using block closes the writer even
            // if writing fails part way.
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartElement("Plugins");
                writer.WriteAttributeString("version", "1.0");
                foreach (PluginItem item in this)
                {
                    writer.WriteStartElement("Item");
                    writer.WriteElementString("AssemblyName", item.AssemblyName);
                    writer.WriteElementString("TypeName", item.TypeName);
                    writer.WriteElementString("Description", item.Description);
                    // bool.ToString gives True or False, which Convert.ToBoolean in Load reads
                    // back.
                    writer.WriteElementString("Disabled", item.Disabled.ToString());
                    writer.WriteElementString("DoNotCallIfTrusted", item.DoNotCallIfTrusted.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
