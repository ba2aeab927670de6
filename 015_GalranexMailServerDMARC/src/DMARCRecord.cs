/*
 * Holds the tags of one DMARC policy record and converts between this object and the
 * semicolon-separated tag=value text published in DNS. Parse starts from the defaults in the
 * property initializers and overwrites only the tags it finds. So "v=DMARC1; p=reject" keeps
 * relaxed alignment, pct 100 and the 86400-second interval. ToString goes the other way and leaves
 * out most tags that still hold those defaults. ToPolicyPublished copies the policy fields into a
 * report's published-policy section.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Galranex.MailServer.DMARC
{
    /// <summary>
    /// https://dmarc.org/2015/08/record-discovery-and-record-format/
    /// v = [DMARC, 1, 0] pct="[25, 47,83]"; rua=foo@example.com;
    /// ruf=foo@example.com; ; adkim=r; aspf=s; fo=d; p=[none, quarantine,
    /// reject]; rf=[afrf,other]; ri=[86400,2400]; sp=[none, quarantine, reject]
    /// </summary>
    public class DMARCRecord
    {
        /// <summary>
        /// ToString compares adkim, aspf, pct, rf, sp and ri against these same values to decide
        /// what to omit. Changing a default here therefore changes both what a parsed record
        /// assumes and what gets printed.
        /// </summary>
        public string Version { get; set; } = "DMARC1";
        public string ADKIM { get; set; } = "r";
        public string ASPF { get; set; } = "r";
        public string FailureReporting { get; set; } = "0";
        public string Policy { get; set; } = "none";
        public int Percentage { get; set; } = 100;
        public string ReportFormat { get; set; } = "afrf";
        public int ReportInterval { get; set; } = 86400;
        public List<string> AggregateRecipients { get; set; } = new List<string>();
        public List<string> FailureRecipients { get; set; } = new List<string>();
        public string SubdomainPolicy { get; set; } = "none";

        public string Original { get; set; } = "";

        public DMARCRecord()
        {
        }

        public PolicyPublished ToPolicyPublished (string domain)
        {
            return new PolicyPublished
            {
                ADKIM = ADKIM,
                ASPF = ASPF,
                Domain = domain,
                Policy = Policy,
                SubPolicy = SubdomainPolicy,
                Percentage = Percentage
            };
        }
        

        /// <summary>
        /// Turns each address into a mailto: URI and joins them with commas, so [a, b] becomes
        /// mailto:a,mailto:b. The loop strips the trailing comma, and an empty list yields an empty
        /// string.
        /// </summary>
        internal static string FormatRecipients(List<string> list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in list)
            {
                sb.Append("mailto:" + s + ",");
            }
            string outStr = sb.ToString();
            while (outStr.EndsWith(","))
            {
                outStr = outStr.Substring(0, outStr.Length - 1);
            }
            return outStr;
        }
        /// <summary>
        /// Does the reverse of FormatRecipients. It keeps only the comma-separated parts that start
        /// with mailto: in any letter case, drops that prefix, and cuts off any size limit after
        /// '!', so mailto:r!10m gives r. Parts without mailto: are skipped.
        /// </summary>
        internal static List<string> ParseRecipients(string inStr)
        {
            List<string> list = new List<string>();
            string[] sa = inStr.Split(new char[] { ',' });
            foreach (string s in sa)
            {
                if (s.ToLower().StartsWith("mailto:"))
                {
                    string v = s.Replace("mailto:", "").Trim();
                    int i = v.IndexOf("!");
                    if (i > -1)
                    {
                        v = v.Substring(0, i);
                    }
                    list.Add(v);
                }
            }
            return list;
        }
        /// <summary>
        /// v, p and fo are always written. adkim and aspf appear only when exactly s; pct, rf, sp
        /// and ri only when they differ from their defaults; rua and ruf only when their lists are
        /// non-empty. Each tag ends in "; ", then Trim and the loop remove the final separator, so
        /// a default record prints as v=DMARC1; p=none; fo=0.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            
            sb.Append("v=" + Version + "; ");
            sb.Append("p=" + Policy.ToString().ToLower() + "; ");
            sb.Append("fo=" + FailureReporting + "; ");
            if (ADKIM == "s")
            {
                sb.Append("adkim=s; ");
            }
            if (ASPF == "s")
            {
                sb.Append("aspf=s; ");
            }
            if (Percentage != 100)
            {
                sb.Append(string.Format("pct={0}; ", Percentage));
            }
            if (ReportFormat != "afrf")
            {
                sb.Append("rf=" + ReportFormat + "; ");
            }
            if (SubdomainPolicy.ToLower() != "none")
            {
                sb.Append("sp=" + SubdomainPolicy.ToLower() + "; ");
            }
            if (ReportInterval != 86400)
            {
                sb.Append(string.Format("ri={0}; ", ReportInterval));
            }
            if (AggregateRecipients.Count > 0)
            {
                sb.Append("rua=" + FormatRecipients(AggregateRecipients) + "; ");
            }
            if (FailureRecipients.Count > 0)
            {
                sb.Append("ruf=" + FormatRecipients(FailureRecipients) + "; ");
            }
            string outString = sb.ToString().Trim();
            while (outString.EndsWith(";"))
            {
                outString = outString.Substring(0, outString.Length - 1);
            }
            return outString;
        }

        /// <summary>
        /// Splits on ';', ignores blank pieces, and requires each piece to split on '=' into
        /// exactly two parts. A piece with a second '=', a version other than DMARC1 in any case, a
        /// non-numeric pct or ri, or a null input throws inside the try. The catch puts the message
        /// into error and returns null. Terms are matched exactly and case-sensitively, unknown
        /// terms are ignored, and values are stored untrimmed.
        /// </summary>
        public static DMARCRecord Parse(string inString, ref string error)
        {
            try
            {
                error = "";
                DMARCRecord record = new DMARCRecord();
                string[] sa = inString.Split(new char[] { ';' });
                foreach (string s in sa)
                {
                    if (s.Trim() != "")
                    {
                        string[] ta = s.Trim().Split(new char[] { '=' });
                        if (ta.Length != 2)
                        {
                            throw new Exception("Error parsing DMARC record");
                        }
                        string term = ta[0];
                        string value = ta[1];
                        switch (term)
                        {
                            case "v":
                                record.Version = value;
                                if (record.Version.ToUpper() != "DMARC1")
                                {
                                    throw new Exception("Unknown DMARC version " + record.Version);
                                }
                                break;
                            case "adkim":
                                record.ADKIM = value;
                                break;
                            case "aspf":
                                record.ASPF = value;
                                break;
                            case "fo":
                                record.FailureReporting = value;
                                break;
                            case "p":
                                record.Policy = value;
                                break;
                            case "pct":
                                // Convert.ToInt32 throws on text such as 50%, and the catch below
                                // turns that into the error string.
                                record.Percentage = Convert.ToInt32(value);
                                break;
                            case "rf":
                                record.ReportFormat = value;
                                break;
                            case "ri":
                                record.ReportInterval = Convert.ToInt32(value);
                                break;
                            case "rua":
                                record.AggregateRecipients = ParseRecipients(value);
                                break;
                            case "ruf":
                                record.FailureRecipients = ParseRecipients(value);
                                break;
                            case "sp":
                                record.SubdomainPolicy = value;
                                break;
                        }
                    }
                }
                return record;
            }
            catch (Exception Gex)
            {
                error = Gex.Message;
                return null;
            }
        }
    }
}
