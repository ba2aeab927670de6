/*
 * Declares a settings contract of read-write values, two of them DateTime, with FillData and
 * Update each offered as a blocking method and as a Task-returning twin.
 */
using System;
using System.Threading.Tasks;

namespace Galranex.MailServer.Interfaces
{
    public interface IAbuseIPDBSettings
    {
        bool Enabled { get; set; }
        string APIKey { get; set; }
        bool ReportLockout { get; set; }
        DateTime LastBLDownloaded { get; set; }
        int ConfidenceMinimum { get; set; }
        bool UseBlacklist { get; set; }
        int DownloadInterval { get; set; }
        DateTime SuspendedUntil { get; set; }
        void FillData();
        Task FillDataAsync();
        void Update();
        Task UpdateAsync();
    }
}
