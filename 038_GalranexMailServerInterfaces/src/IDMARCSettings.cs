/*
 * Declares boolean switches and one string, read by FillDataAsync and written by UpdateAsync;
 * unlike IAbuseIPDBSettings it has no blocking forms.
 */
using System.Threading.Tasks;

namespace Galranex.MailServer.Interfaces
{
    public interface IDMARCSettings
    {
        bool UseDMARC { get; set; }
        bool LogDMARC { get; set; }
        bool SendDMARCAggregateReports { get; set; }
        bool SendDMARCFailureReports { get; set; }
        string SendDMARCReportsTo { get; set; }
        Task UpdateAsync();
        Task FillDataAsync();
    }
}
