/*
 * Loads subject-matching rules from TPPriorityRules.xml in a given folder and uses them to pick a
 * priority and a replacement subject for a message. The rule list can also be written back to the
 * same file with XmlSerializer. Reading and matching run under one shared lock.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Galranex.Smtp
{
    public class TPPriorityRules : List<TPPriorityRule> {

    }
    public class TPPriorityRule
    {
        public string SubjectContains { get; set; }
        public int AssignPriority { get; set; }
        public string NewSubject { get; set; }
    }
    public static class TPPriorities
    {
        /// <summary>
        /// Shared lock, so concurrent callers read and match the rules file one at a time.
        /// </summary>
        private static object obj = new object();
        public static void GetPriorityAndNewSubject(string subject, string pgmPath, out int priority, out string newSubject)
        {
            newSubject = null;
            // The value -2 stays in place when no rule matches or any step throws.
            priority = -2;
            try
            {
                lock (obj)
                {
                    string ttjfile = Path.Combine(pgmPath, "TPPriorityRules.xml");
                    if (!File.Exists(ttjfile))
                    {
                        priority = -1;
                    }
                    TPPriorityRules rules = null;
                    XmlSerializer ser = new XmlSerializer(typeof(TPPriorityRules));
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (StreamReader r = new StreamReader(ttjfile))
                    using (XmlReader xr = XmlReader.Create(r, settings)) rules = (TPPriorityRules)ser.Deserialize(xr);

                    // Every matching rule overwrites both outputs, so the last match in file order
                    // wins. For example, the subject "Urgent: down" matches SubjectContains
                    // "urgent" because both sides are upper-cased.
                    foreach (TPPriorityRule rule in rules)
                    {
                        if (subject.ToUpper().Contains(rule.SubjectContains.ToUpper()))
                        {
                            priority = rule.AssignPriority;
                            newSubject = rule.NewSubject;
                        }
                    }
                }
            }
            catch
            {
                priority = -2;
            }
        }
        public static void DumpTPPriorities(TPPriorityRules rules, string pgmPath)
        {
            string ttjfile = Path.Combine(pgmPath, "TPPriorityRules.xml");
            XmlSerializer ser = new XmlSerializer(typeof(TPPriorityRules));
            // Passing false overwrites any existing file rather than appending to it.
            using (StreamWriter w = new StreamWriter(ttjfile, false)) ser.Serialize(w, rules);
        }
    }

}
