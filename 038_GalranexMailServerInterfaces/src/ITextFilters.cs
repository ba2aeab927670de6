/*
 * Declares switches and a Data string; its LoadAsync and UpdateAsync take a connString argument,
 * unlike the argument-less ones of IServerGreetings and ISmartServer.
 */
using System.Threading.Tasks;

namespace Galranex.MailServer.Interfaces
{
    public interface ITextFilters
    {
        bool Disabled { get; set; }
        bool CaseSensitive { get; set; }
        bool ScanMessageBodies { get; set; }
        bool NoBlankSubjects { get; set; }
        string Data { get; set; }
        Task LoadAsync(string connString);
        Task UpdateAsync(string connString);
    }
}
