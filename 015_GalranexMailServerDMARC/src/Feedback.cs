/*
 * Builds, writes and reads an aggregate feedback document. AddRecord turns one message's
 * evaluation into a Record. IndexOfSame scans the existing records with IsMatch, and a match only
 * has its count raised, so repeated outcomes from one source collapse into a single row. Save
 * writes the optional metadata and published-policy sections plus every record as indented XML
 * under a feedback root. Load reads the same element names back and appends what it finds to
 * Records without merging.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Net.Sockets;
using System.Xml;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using Galranex.MailServer.DKIM;
using Microsoft.Win32;

namespace Galranex.MailServer.DMARC
{
    public class Feedback
    {
        /// <summary>
        /// Stays null until assigned or loaded. Save skips the section while it is null.
        /// </summary>
        public ReportMetadata ReportMetadata { get; set; }
        public PolicyPublished PolicyPublished { get; set; }
        /// <summary>
        /// Starts empty. Records keep the order in which they were first added or loaded, and Save
        /// writes them in that order.
        /// </summary>
        public List<Record> Records { get; set; } = new List<Record>();

        /// <summary>
        /// Lower-cases the disposition and both results before storing them, so disp, dkimResult
        /// and spfResult must not be null; ToLower on null throws. fromDomain serves as header_from
        /// and also as the domain of the DKIM and SPF auth results.
        /// </summary>
        public void AddRecord(string fromDomain, string toDomain, string sourceIp, string disp, string dkimResult, string dkimSelector, string spfResult)
        {
            disp = disp.ToLower();
            dkimResult = dkimResult.ToLower();
            spfResult = spfResult.ToLower();
            Record rec = new Record
            {
                Row = new Row { SourceIp = sourceIp, Count = 1, PolicyEvaluated = new PolicyEvaluated { Disposition = disp, DKIM = dkimResult, SPF = spfResult } },
                Identifiers = new Identifiers { HeaderFrom = fromDomain, EnvelopeTo = toDomain }
            };
            // AuthResults is always created here, so IsMatch and Save can read its DKIM and SPF
            // members directly on records built by this method.
            rec.AuthResults = new AuthResults();
            // The DKIM auth result is left out when the result is empty or the selector is the
            // literal "???". For example, dkimResult "pass" with selector "???" still records dkim
            // "pass" under policy_evaluated but writes no dkim element under auth_results.
            if (dkimResult != "" && dkimSelector != "???")
            {
                rec.AuthResults.DKIM = new DKIM { Domain = fromDomain, Result = dkimResult, Selector = dkimSelector };
            }
            // An empty SPF result leaves SPF null, so no spf element is written for this record.
            if (spfResult != "")
            {
                rec.AuthResults.SPF = new SPF { Domain = fromDomain, Result = spfResult };
            }
            // Example: two calls with the same source IP, disposition, results and selector
            // produce one record with Count 2. A different source IP adds a second record with
            // Count 1.
            int index = IndexOfSame(rec);
            if (index == -1)
            {
                Records.Add(rec);
            }
            else
            {
                // Raises the count of the record already in the list; the newly built record is
                // discarded.
                ++Records[index].Row.Count;
            }
        }

        /// <summary>
        /// Compares case-insensitively the source IP, the three evaluated fields, whether each of
        /// DKIM and SPF is present, and the fields of those present. Identifiers are not compared.
        /// Two records that differ only in header_from or envelope_to, with neither auth result
        /// present, count as the same, and the first record's identifiers are kept.
        /// </summary>
        private bool IsMatch(Record rec1, Record rec2)
        {
            bool same = String.Compare(rec1.Row.SourceIp, rec2.Row.SourceIp, true) == 0
                && String.Compare(rec1.Row.PolicyEvaluated.Disposition, rec2.Row.PolicyEvaluated.Disposition, true) == 0
                && String.Compare(rec1.Row.PolicyEvaluated.DKIM, rec2.Row.PolicyEvaluated.DKIM, true) == 0
                && String.Compare(rec1.Row.PolicyEvaluated.SPF, rec2.Row.PolicyEvaluated.SPF, true) == 0;
            if (!same)
            {
                return false;
            }
            // A record with a DKIM result never matches one without, even when every other field
            // is equal.
            if (rec1.AuthResults.DKIM != null
                && rec2.AuthResults.DKIM == null)
            {
                return false;
            }
            if (rec1.AuthResults.DKIM == null
                && rec2.AuthResults.DKIM != null)
            {
                return false;
            }
            if (rec1.AuthResults.SPF != null
                && rec2.AuthResults.SPF == null)
            {
                return false;
            }
            if (rec1.AuthResults.SPF == null
                && rec2.AuthResults.SPF != null)
            {
                return false;
            }

            // Reset to true so that, when both DKIM results are absent, this step cannot reject
            // the pair.
            same = true;
            if (rec1.AuthResults.DKIM != null
                && rec2.AuthResults.DKIM != null)
            {
                same = String.Compare(rec1.AuthResults.DKIM.Domain, rec2.AuthResults.DKIM.Domain, true) == 0
                    && String.Compare(rec1.AuthResults.DKIM.Result, rec2.AuthResults.DKIM.Result, true) == 0
                    && String.Compare(rec1.AuthResults.DKIM.Selector, rec2.AuthResults.DKIM.Selector, true) == 0
                    ;
            }
            if (!same)
            {
                return false;
            }
            // Reset again for the SPF step. When both SPF results are absent, the pair matches on
            // the checks already passed.
            same = true;
            if (rec1.AuthResults.SPF != null
                && rec2.AuthResults.SPF != null)
            {
                same = String.Compare(rec1.AuthResults.SPF.Domain, rec2.AuthResults.SPF.Domain, true) == 0
                    && String.Compare(rec1.AuthResults.SPF.Result, rec2.AuthResults.SPF.Result, true) == 0
                    ;
            }
            return same;
        }

        /// <summary>
        /// Linear scan that returns the first match, or -1 when none exists. Each AddRecord call
        /// therefore costs time in proportion to the number of records.
        /// </summary>
        private int IndexOfSame(Record record)
        {
            for (int i = 0; i < Records.Count; ++i)
            {
                if (IsMatch(Records[i], record))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// XmlWriter.Create creates the file, replacing one that already exists. Elements are
        /// nested with four-space indentation in a fixed order: report_metadata, policy_published,
        /// then one record element for each entry.
        /// </summary>
        public void Save(string fileName)
        {
            var settings = new XmlWriterSettings { Indent = true, IndentChars = "    " };
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartElement("feedback");

                if (ReportMetadata != null)
                {
                    writer.WriteStartElement("report_metadata");
                    writer.WriteElementString("org_name", ReportMetadata.OrgName);
                    writer.WriteElementString("email", ReportMetadata.Email);
                    writer.WriteElementString("report_id", ReportMetadata.ReportId);
                    // begin and end are written as plain integers, matching the Convert.ToInt32
                    // reads in Load.
                    if (ReportMetadata.DateRange != null)
                    {
                        writer.WriteStartElement("date_range");
                        writer.WriteElementString("begin", ReportMetadata.DateRange.Begin.ToString());
                        writer.WriteElementString("end", ReportMetadata.DateRange.End.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                if (PolicyPublished != null)
                {
                    writer.WriteStartElement("policy_published");
                    // Each policy field is written only when it is not the empty string. Because
                    // PolicyPublished starts with "r", "r", "none" and "none", those elements
                    // appear unless they are cleared.
                    if (PolicyPublished.Domain != "")
                    {
                        writer.WriteElementString("domain", PolicyPublished.Domain);
                    }
                    if (PolicyPublished.ADKIM != "")
                    {
                        writer.WriteElementString("adkim", PolicyPublished.ADKIM);
                    }
                    if (PolicyPublished.ASPF != "")
                    {
                        writer.WriteElementString("aspf", PolicyPublished.ASPF);
                    }
                    if (PolicyPublished.Policy != "")
                    {
                        writer.WriteElementString("p", PolicyPublished.Policy);
                    }
                    if (PolicyPublished.SubPolicy != "")
                    {
                        writer.WriteElementString("sp", PolicyPublished.SubPolicy);
                    }
                    // pct is always written, 100 by default.
                    writer.WriteElementString("pct", PolicyPublished.Percentage.ToString());
                    writer.WriteEndElement();
                }

                foreach (var rec in Records)
                {
                    writer.WriteStartElement("record");
                    writer.WriteStartElement("row");
                    writer.WriteElementString("source_ip", rec.Row.SourceIp);
                    writer.WriteElementString("count", rec.Row.Count.ToString());
                    writer.WriteStartElement("policy_evaluated");
                    writer.WriteElementString("disposition", rec.Row.PolicyEvaluated.Disposition);
                    writer.WriteElementString("dkim", rec.Row.PolicyEvaluated.DKIM);
                    writer.WriteElementString("spf", rec.Row.PolicyEvaluated.SPF);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement("identifiers");
                    writer.WriteElementString("header_from", rec.Identifiers.HeaderFrom);
                    // header_from is always written; envelope_to is written only when non-empty.
                    if (rec.Identifiers.EnvelopeTo != "")
                    {
                        writer.WriteElementString("envelope_to", rec.Identifiers.EnvelopeTo);
                    }
                    writer.WriteEndElement();
                    // auth_results is written even when both DKIM and SPF are null, leaving the
                    // element empty.
                    writer.WriteStartElement("auth_results");
                    if (rec.AuthResults.DKIM != null)
                    {
                        writer.WriteStartElement("dkim");
                        writer.WriteElementString("domain", rec.AuthResults.DKIM.Domain);
                        writer.WriteElementString("result", rec.AuthResults.DKIM.Result);
                        writer.WriteElementString("selector", rec.AuthResults.DKIM.Selector);
                        writer.WriteEndElement();
                    }
                    if (rec.AuthResults.SPF != null)
                    {
                        writer.WriteStartElement("spf");
                        writer.WriteElementString("domain", rec.AuthResults.SPF.Domain);
                        writer.WriteElementString("result", rec.AuthResults.SPF.Result);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads only when the document element is named feedback; otherwise nothing changes. Each
        /// section object is created only when its element exists, and a missing child element
        /// leaves that property at its class default. Convert.ToInt32 throws a FormatException on
        /// non-numeric begin, end, pct or count text.
        /// </summary>
        public void Load(string fileName)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(fileName);
            XmlNode root = xmlDoc.SelectSingleNode("feedback");
            if (root != null)
            {
                XmlNode node, subNode;
                XmlNode reportMetadata = root.SelectSingleNode("report_metadata");
                if (reportMetadata != null)
                {
                    // Replaces any ReportMetadata set earlier, but only when the file has a
                    // report_metadata element.
                    ReportMetadata = new ReportMetadata();
                    node = reportMetadata.SelectSingleNode("org_name");
                    if (node != null)
                    {
                        ReportMetadata.OrgName = node.InnerText;
                    }
                    node = reportMetadata.SelectSingleNode("email");
                    if (node != null)
                    {
                        ReportMetadata.Email = node.InnerText;
                    }
                    node = reportMetadata.SelectSingleNode("report_id");
                    if (node != null)
                    {
                        ReportMetadata.ReportId = node.InnerText;
                    }
                    XmlNode dateRange = reportMetadata.SelectSingleNode("date_range");
                    if (dateRange != null)
                    {
                        ReportMetadata.DateRange = new DateRange();
                        node = dateRange.SelectSingleNode("begin");
                        if (node != null)
                        {
                            ReportMetadata.DateRange.Begin = Convert.ToInt32(node.InnerText);
                        }
                        node = dateRange.SelectSingleNode("end");
                        if (node != null)
                        {
                            ReportMetadata.DateRange.End = Convert.ToInt32(node.InnerText);
                        }
                    }
                }
                XmlNode policyPublished = root.SelectSingleNode("policy_published");
                if (policyPublished != null)
                {
                    // A pct element missing from the file leaves Percentage at 100.
                    PolicyPublished = new PolicyPublished();
                    node = policyPublished.SelectSingleNode("domain");
                    if (node != null)
                    {
                        PolicyPublished.Domain = node.InnerText;
                    }
                    node = policyPublished.SelectSingleNode("adkim");
                    if (node != null)
                    {
                        PolicyPublished.ADKIM = node.InnerText;
                    }
                    node = policyPublished.SelectSingleNode("aspf");
                    if (node != null)
                    {
                        PolicyPublished.ASPF = node.InnerText;
                    }
                    node = policyPublished.SelectSingleNode("p");
                    if (node != null)
                    {
                        PolicyPublished.Policy = node.InnerText;
                    }
                    node = policyPublished.SelectSingleNode("sp");
                    if (node != null)
                    {
                        PolicyPublished.SubPolicy = node.InnerText;
                    }
                    node = policyPublished.SelectSingleNode("pct");
                    if (node != null)
                    {
                        PolicyPublished.Percentage = Convert.ToInt32(node.InnerText);
                    }
                }
                // Every record element is appended in document order after any records already
                // held.
                XmlNodeList records = root.SelectNodes("record");
                foreach (XmlNode record in records)
                {
                    // Row, Identifiers and AuthResults stay null when their element is missing
                    // from this record.
                    Record rec = new Record();
                    XmlNode row = record.SelectSingleNode("row");
                    if (row != null)
                    {
                        rec.Row = new Row();
                        node = row.SelectSingleNode("source_ip");
                        if (node != null)
                        {
                            rec.Row.SourceIp = node.InnerText;
                        }
                        node = row.SelectSingleNode("count");
                        if (node != null)
                        {
                            // The stored count is taken as it is written; equal rows in the file
                            // are not merged.
                            rec.Row.Count = Convert.ToInt32(node.InnerText);
                        }
                        XmlNode policyEvaluated = row.SelectSingleNode("policy_evaluated");
                        if (policyEvaluated != null)
                        {
                            rec.Row.PolicyEvaluated = new PolicyEvaluated();
                            node = policyEvaluated.SelectSingleNode("disposition");
                            if (node != null)
                            {
                                rec.Row.PolicyEvaluated.Disposition = node.InnerText;
                            }
                            node = policyEvaluated.SelectSingleNode("dkim");
                            if (node != null)
                            {
                                rec.Row.PolicyEvaluated.DKIM = node.InnerText;
                            }
                            node = policyEvaluated.SelectSingleNode("spf");
                            if (node != null)
                            {
                                rec.Row.PolicyEvaluated.SPF = node.InnerText;
                            }
                        }
                    }
                    XmlNode identifiers = record.SelectSingleNode("identifiers");
                    if (identifiers != null)
                    {
                        rec.Identifiers = new Identifiers();
                        node = identifiers.SelectSingleNode("header_from");
                        if (node != null)
                        {
                            rec.Identifiers.HeaderFrom = node.InnerText;
                        }
                        node = identifiers.SelectSingleNode("envelope_to");
                        if (node != null)
                        {
                            rec.Identifiers.EnvelopeTo = node.InnerText;
                        }
                    }
                    XmlNode authResults = record.SelectSingleNode("auth_results");
                    if (authResults != null)
                    {
                        rec.AuthResults = new AuthResults();
                        XmlNode dkim = authResults.SelectSingleNode("dkim");
                        if (dkim != null)
                        {
                            rec.AuthResults.DKIM = new DKIM();
                            node = dkim.SelectSingleNode("domain");
                            if (node != null)
                            {
                                rec.AuthResults.DKIM.Domain = node.InnerText;
                            }
                            node = dkim.SelectSingleNode("result");
                            if (node != null)
                            {
                                rec.AuthResults.DKIM.Result = node.InnerText;
                            }
                            node = dkim.SelectSingleNode("selector");
                            if (node != null)
                            {
                                rec.AuthResults.DKIM.Selector = node.InnerText;
                            }
                        }
                        XmlNode spf = authResults.SelectSingleNode("spf");
                        if (spf != null)
                        {
                            rec.AuthResults.SPF = new SPF();
                            node = spf.SelectSingleNode("domain");
                            if (node != null)
                            {
                                rec.AuthResults.SPF.Domain = node.InnerText;
                            }
                            node = spf.SelectSingleNode("result");
                            if (node != null)
                            {
                                rec.AuthResults.SPF.Result = node.InnerText;
                            }
                        }
                    }
                    // Added without IndexOfSame, so a file with two identical rows loads as two
                    // records.
                    Records.Add(rec);
                }
            }
        }
    }
}
