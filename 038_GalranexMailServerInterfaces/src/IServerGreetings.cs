/*
 * Declares four read-write strings, loaded by LoadAsync and written by UpdateAsync; neither method
 * takes arguments.
 */
using System.Threading.Tasks;

namespace Galranex.MailServer.Interfaces
{
    public interface IServerGreetings
    {
        string SmtpGreeting { get; set; }
        string ImapGreeting { get; set; }
        string Pop3Greeting { get; set; }
        string UserAgent { get; set; }
        Task LoadAsync();
        Task UpdateAsync();
    }
}
