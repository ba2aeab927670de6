/*
 * Plain data classes that mirror the elements Feedback writes and reads. Their initial values are
 * what Save emits, and what Load leaves in place, when a field is not set.
 */
namespace Galranex.MailServer.DMARC
{
    public class ReportMetadata
    {
        public string OrgName { get; set; } = "";
        public string Email { get; set; } = "";
        public string ReportId { get; set; } = "";
        /// <summary>
        /// Null by default, in which case Save writes no date_range element.
        /// </summary>
        public DateRange DateRange { get; set; }
    }

    public class DateRange
    {
        /// <summary>
        /// Stored as 32-bit integers and written by Save with ToString.
        /// </summary>
        public int Begin { get; set; } = 0;
        public int End { get; set; } = 0;
    }

    public class PolicyPublished
    {
        public string Domain { get; set; } = "";
        /// <summary>
        /// "r", "r", "none", "none" and 100 are written by Save unless changed.
        /// </summary>
        public string ADKIM { get; set; } = "r";
        public string ASPF { get; set; } = "r";
        public string Policy { get; set; } = "none";
        public string SubPolicy { get; set; } = "none";
        public int Percentage { get; set; } = 100;
    }

    public class Record
    {
        public Row Row { get; set; }
        public Identifiers Identifiers { get; set; }
        public AuthResults AuthResults { get; set; }
    }

    public class Row
    {
        public string SourceIp { get; set; } = "";
        /// <summary>
        /// Zero here; AddRecord starts each new row at 1.
        /// </summary>
        public int Count { get; set; } = 0;
        public PolicyEvaluated PolicyEvaluated { get; set; }
    }

    public class PolicyEvaluated
    {
        /// <summary>
        /// Loaded records keep "none" for any of these elements missing from the file.
        /// </summary>
        public string Disposition { get; set; } = "none";
        public string DKIM { get; set; } = "none";
        public string SPF { get; set; } = "none";
    }

    public class Identifiers
    {
        public string HeaderFrom { get; set; } = "";
        public string EnvelopeTo { get; set; } = "";
    }

    public class AuthResults
    {
        /// <summary>
        /// Each is null when no result of that kind was recorded, and Save then omits its element.
        /// </summary>
        public DKIM DKIM { get; set; }
        public SPF SPF { get; set; }
    }

    public class DKIM
    {
        /// <summary>
        /// Empty by default; Load fills these only from the elements present.
        /// </summary>
        public string Domain { get; set; } = "";
        public string Result { get; set; } = "";
        public string Selector { get; set; } = "";
    }

    public class SPF
    {
        public string Domain { get; set; } = "";
        public string Result { get; set; } = "";
    }
}
