/*
 * Declares the contracts for a text-line network service: a server exposes a connections processor
 * and can be started on an IP address and stopped, while each protocol processor holds one socket,
 * reads and sends lines, carries TLS version flags and runs its service. Both report through the
 * same logging delegate type.
 */
using System.Net.Sockets;
using System.Net;
using Galranex.MailServer.Interfaces;

namespace Galranex.AbstractServices
{
    public interface IServer
    {
        string ProtocolName { get; set; }
        int Port { get; set; }
        LogCommandsDelegate OnLogCommands { get; set; }

        IConnectionsProcessor GetConnectionsProcessor();
        void AddToLog(string msg);
        void Start(System.Net.IPAddress ipAddress);
        void Stop();
    }

    public interface IProtocolProcessor
    {
        Socket ASocket { get; set; }
        int Id { get; set; }
        IServerSettings ServerSettings { get; set; }
        IServerOptions ServerOptions { get; set; }
        LogCommandsDelegate OnLogCommands { get; set; }
        AsyncAutoResetEvent CancelEvent { get; set; }

        void WriteToLog(string msg);
        string ReceiveLine();
        /// <summary>
        /// One independent flag per TLS version; the interface sets no rule on combining them.
        /// </summary>
        bool Tls1 { get; set; }
        bool Tls11 { get; set; }
        bool Tls12 { get; set; }
        bool Tls13 { get; set; }

        void SendLine(string str);
        void RunService();
    }

    /// <summary>
    /// Matches both OnLogCommands properties, so one handler can serve servers and processors.
    /// </summary>
    public delegate void LogCommandsDelegate(object sender, string msg);
}
