/*
 * Declares read-write settings, including an address, a port, an integer SecurityType and
 * credentials, with argument-less LoadAsync and SaveAsync as its only methods.
 */
using System.Threading.Tasks;

namespace Galranex.MailServer.Interfaces
{
    public interface IArchiverSettings
    {
        bool WriteToFiles { get; set; }
        bool UseLocalAccount { get; set; }
        string LocalAccount { get; set; }
        bool UseRemoteServer { get; set; }
        string ServerAddress { get; set; }
        int ServerPort { get; set; }
        int SecurityType { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        string MailFrom { get; set; }
        string RcptTo { get; set; }
        Task LoadAsync();
        Task SaveAsync();
    }
}
