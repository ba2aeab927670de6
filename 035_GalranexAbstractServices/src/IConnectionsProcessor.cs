/*
 * AbstractServer sets ProtocolName, Listeners and OnLogCommands on an implementation, then runs
 * ProcessConnections as the body of a dedicated thread.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace Galranex.AbstractServices
{
    public interface IConnectionsProcessor
    {
        string ProtocolName { get; set; }
        List<TcpListener> Listeners { get; set; }
        
        LogCommandsDelegate OnLogCommands { get; set; }
        IProtocolProcessor GetProtocolProcessor();
        void AddToLog(string str);
        void ProcessConnections();
    }
}
