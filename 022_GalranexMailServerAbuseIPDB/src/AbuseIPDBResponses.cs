/*
 * Data contracts that map three kinds of service reply onto typed objects by wire name: a list of
 * scored addresses with metadata, a detailed check of one address with its reports, and a short
 * result for a submitted report. Each date travels as a private string member and is exposed
 * through a DateTime property that converts with XmlConvert in UTC mode, so the wire text and the
 * typed value stay in step. Three of the four date getters catch parse failures and return a
 * year-1900 value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace Galranex.MailServer.AbuseIPDB
{
    [DataContract]
    public class BlackListResponse : AbResponse
    {
        /// <summary>
        /// Order puts "meta" ahead of "data" when the object is written out.
        /// </summary>
        [DataMember(Name = "meta", Order = 0)]
        public Meta Meta { get; set; }

        /// <summary>
        /// A public field rather than a property, still picked up by the contract. The initializer
        /// only applies to objects built with new; data contract deserialization skips constructors
        /// and initializers, so a reply without "data" leaves this null.
        /// </summary>
        [DataMember(Name = "data", Order = 1)]
        public List<DataItem> AbuseData = new List<DataItem>();
    }

    [DataContract]
    public class Meta
    {
        /// <summary>
        /// The raw wire text is kept in this private member, and GeneratedAt parses it on each
        /// read.
        /// </summary>
        [DataMember(Name = "generatedAt")]
        private string generatedAt;

        public DateTime GeneratedAt
        {
            get
            {
                // Any exception from parsing, such as a malformed string, is caught here.
                try
                {
                    return XmlConvert.ToDateTime(generatedAt, XmlDateTimeSerializationMode.Utc);
                }
                catch
                {
                    // Stands in for an unreadable timestamp; callers see a year-1900 value rather
                    // than an exception.
                    return new DateTime(1900, 1, 1);
                }
            }
            set
            {
                // UTC mode converts a Local value to UTC before formatting, so reading it back
                // yields a value of kind Utc.
                generatedAt = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);

            }
        }

    }

    [DataContract]
    public class DataItem
    {
        [DataMember(Name = "ipAddress")]
        public string IPAddress { get; set; }

        [DataMember(Name = "abuseConfidenceScore")]
        public int AbuseConfidenceScore { get; set; }

        [DataMember(Name = "lastReportedAt")]
        private string lastReportedAt;
        public DateTime LastReportedAt
        {
            get
            {
                try
                {
                    return XmlConvert.ToDateTime(lastReportedAt, XmlDateTimeSerializationMode.Utc);
                }
                catch
                {
                    return new DateTime(1900,1,1);
                }
            }
            set
            {
                lastReportedAt = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);
            }
        }

        public override string ToString()
        {
            // Uses the parsed LastReportedAt, so a bad timestamp prints as the year-1900 fallback.
            return String.Format("IPAddress={0} AbuseConfidenceScore={1} LastReportedAt={2}",IPAddress,AbuseConfidenceScore,LastReportedAt);
        }
    }

    [DataContract]
    public class CheckResponse : AbResponse
    {
        [DataMember(Name = "data")]
        public CheckData Data { get; set; }

    }

    [DataContract]
    public class CheckData
    {
        [DataMember(Name = "ipAddress")]
        public string IPAddress { get; set; }

        [DataMember(Name = "isPublic")]
        public bool IsPublic {  get; set; }

        [DataMember(Name = "ipVersion")]
        public string IpVersion { get; set; }

        /// <summary>
        /// Nullable, so a reply that omits the flag or sends null stays distinct from false.
        /// </summary>
        [DataMember(Name = "isWhitelisted")]
        public bool? IsWhitelisted { get; set; }

        [DataMember(Name = "abuseConfidenceScore")]
        public int AbuseConfidenceScore { get; set; }

        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }

        [DataMember(Name = "usageType")]
        public string UsageType { get; set; }

        [DataMember(Name = "isp")]
        public string ISP { get; set; }

        [DataMember(Name = "domain")]
        public string Domain {  get; set; }

        /// <summary>
        /// Like the other list initializers, this holds only for objects built with new, not for
        /// deserialized ones.
        /// </summary>
        [DataMember(Name = "hostnames")]
        public List<string> HostNames { get; set; } = new List<string>();

        [DataMember(Name = "countryName")]
        public string CountryName {  get; set; }

        [DataMember(Name = "totalReports")]
        public int TotalReports { get; set; }

        [DataMember(Name = "numDistinctUsers")]
        public int NumDistinctUsers { get; set; }

        [DataMember(Name = "lastReportedAt")]
        private string lastReportedAt;
        public DateTime LastReportedAt
        {
            get
            {
                try
                {
                    return XmlConvert.ToDateTime(lastReportedAt, XmlDateTimeSerializationMode.Utc);
                }
                catch
                {
                    return new DateTime(1900, 1, 1);
                }
            }
            set
            {
                lastReportedAt = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);
            }
        }

        [DataMember(Name = "reports")]
        public List<ReportItem> Reports { get; set; } = new List<ReportItem>();
    }

    [DataContract]
    public class ReportItem
    {
        [DataMember(Name = "reportedAt")]
        private string reportedAt;
        public DateTime ReportedAt
        {
            get
            {
                // Unlike the other date getters there is no catch here, so a malformed or absent
                // reportedAt makes reading ReportedAt throw.
                return XmlConvert.ToDateTime(reportedAt, XmlDateTimeSerializationMode.Utc);
            }
            set
            {
                reportedAt = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);
            }
        }

        [DataMember(Name = "comment")]
        public string Comment { get; set; }

        [DataMember(Name = "categories")]
        public List<int> Categories { get; set; } = new List<int>();

        /// <summary>
        /// Filled from the wire member named "reported".
        /// </summary>
        [DataMember(Name = "reported")]
        public int ReporterId { get; set; }

        [DataMember(Name = "reporterCountryCode")]
        public string ReporterCountryCode { get; set; }

        [DataMember(Name = "reporterCountryName")]
        public string ReporterCountryName { get; set; }
    }

    [DataContract]
    public class ReportResponse : AbResponse
    {
        [DataMember(Name = "data")]
        public ReportData Data { get; set; }
    }

    [DataContract]
    public class ReportData
    {
        [DataMember(Name = "ipAddress")]
        public string IPAddress { get; set; }

        [DataMember(Name = "abuseConfidenceScore")]
        public int AbuseConfidenceScore {  get; set; }
    }
}
