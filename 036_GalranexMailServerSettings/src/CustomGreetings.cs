/*
 * Holds the greeting texts and flags a mail server shows for SMTP, POP3 and IMAP, starting from
 * built-in defaults. Load can overwrite these defaults from a flat XML file, and Save writes them
 * back in the same element layout. The Generate methods read the properties at call time, so
 * values loaded earlier shape every later greeting. Each protocol greeting goes through one shared
 * builder that adds the assembly version and the current UTC time when the flags allow.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Galranex.MailServer.SettingsInterfaces;
using System.Text;

namespace Galranex.MailServer.Settings
{
    public class CustomGreetings : ICustomGreetings
    {
        public bool FromFile { get; set; }
        public string SmtpGreeting { get; set; } = "GalraNex Mail Server SMTP Module";
        public string Pop3Greeting { get; set; } = "GalraNex Mail Server POP3 Module";
        public string ImapGreeting { get; set; } = "GalraNex Mail Server IMAP Module";
        public string HeaderParameter { get; set; } = "GalraNex Mail Server .NET v.{0}";
        public bool IncludeVersion { get; set; } = true;
        public bool IncludeDateTime { get; set; } = true;

        public void Load(string fileName)
        {
            // A missing file leaves every default in place and FromFile false.
            if (!File.Exists(fileName))
                return;
            var doc = new XmlDocument();
            // With no resolver, external entities and DTD references are not fetched while
            // parsing.
            doc.XmlResolver = null;
            doc.Load(fileName);
            // Only a top-level CustomGreetings element is read, and any absent child keeps its
            // current value, so partial files work.
            var root = doc.SelectSingleNode("CustomGreetings");
            if (root == null) return;

            var node = root.SelectSingleNode("SmtpGreeting");
            if (node != null)
                this.SmtpGreeting = node.InnerText;
            node = root.SelectSingleNode("Pop3Greeting");
            if (node != null)
                this.Pop3Greeting = node.InnerText;
            node = root.SelectSingleNode("ImapGreeting");
            if (node != null)
                this.ImapGreeting = node.InnerText;
            node = root.SelectSingleNode("HeaderParameter");
            if (node != null)
                this.HeaderParameter = node.InnerText;
            node = root.SelectSingleNode("IncludeVersion");
            // Convert.ToBoolean reads "True" or "false" in any letter case, which matches what
            // Save writes; other text throws a FormatException.
            if (node != null)
                this.IncludeVersion = Convert.ToBoolean(node.InnerText);
            node = root.SelectSingleNode("IncludeDateTime");
            if (node != null)
                this.IncludeDateTime = Convert.ToBoolean(node.InnerText);
            // FromFile becomes true only after every present element has parsed without throwing.
            this.FromFile = true;
        }

        public void Save(string fileName)
        {
            var settings = new XmlWriterSettings { Indent = true, IndentChars = "    " };
            using (var writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartElement("CustomGreetings");
                writer.WriteElementString("SmtpGreeting", this.SmtpGreeting);
                writer.WriteElementString("Pop3Greeting", this.Pop3Greeting);
                writer.WriteElementString("ImapGreeting", this.ImapGreeting);
                writer.WriteElementString("HeaderParameter", this.HeaderParameter.ToString());
                // bool.ToString writes "True" or "False", which Load parses back.
                writer.WriteElementString("IncludeVersion", this.IncludeVersion.ToString());
                writer.WriteElementString("IncludeDateTime", this.IncludeDateTime.ToString());
                writer.WriteEndElement();
            }
        }

        private string GenerateGreeting(Assembly assembly, string greeting)
        {
            var greetingBuild = new StringBuilder();
            greetingBuild.Append(greeting);
            if (IncludeVersion)
            {
                greetingBuild.Append(" v." + assembly.GetName().Version.ToString());
            }
            if (IncludeDateTime)
            {
                greetingBuild.Append(" at " + DateTime.UtcNow.ToString("r"));
            }
            return greetingBuild.ToString();
        }

        public string GenerateSmtpGreeting(Assembly assembly)
        {
            return GenerateGreeting(assembly, this.SmtpGreeting);
        }

        public string GeneratePop3Greeting(Assembly assembly)
        {
            return GenerateGreeting(assembly, this.Pop3Greeting);
        }

        public string GenerateImapGreeting(Assembly assembly)
        {
            return GenerateGreeting(assembly, this.ImapGreeting);
        }

        public string GenerateHeaderParameter(Assembly assembly)
        {
            return string.Format(this.HeaderParameter, assembly.GetName().Version.ToString().Replace(".", ""));
        }

        public string GenerateWebGreeting(Assembly assembly)
        {
            // Unlike the other Generate methods, this one ignores all stored settings and returns
            // only the dotted version.
            return assembly.GetName().Version.ToString();
        }
    }
}
