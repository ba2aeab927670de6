/*
 * Declares a host, port, credentials, two flags and a string of domains, read by LoadAsync and
 * written by UpdateAsync, neither of which takes arguments.
 */
using System.Threading.Tasks;

namespace Galranex.MailServer.Interfaces
{
    public interface ISmartServer
    {
        string Host { get; set; }
        int Port { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        bool AlwaysSmartServer { get; set; }
        bool HoverSmartServer { get; set; }
        string SmartServerDomains { get; set; }
        Task LoadAsync();
        Task UpdateAsync();
    }
}
