/*
 * Exposes two server types through .NET Remoting on one TCP port. Start opens and registers the
 * channel, then registers both types. Stop unregisters the channel that Start stored.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using System.Net.Sockets;


using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Schema;

using Galranex.MailServer.Remoting;
using Galranex.MailServer.RAdmin; 

namespace Galranex.MailServer.RemotingServices
{
    public class RemotingServer
    {
        /// <summary>
        /// Shared by Start and Stop. It is null before Start and after Stop.
        /// </summary>
        private static TcpChannel channel;

        public static void Start(int port)
        {
            channel = new TcpChannel(port);
            ChannelServices.RegisterChannel(channel, false);
            // SingleCall makes a new object for each incoming call, so no state is kept between
            // calls.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteAccess),
                "RemoteAccess", WellKnownObjectMode.SingleCall);

            RemotingConfiguration.RegisterWellKnownServiceType(typeof(RAdminAccess), "RAdminAccess",
                WellKnownObjectMode.SingleCall);
        }

        public static void Stop()
        {
            ChannelServices.UnregisterChannel(channel); 
            // Clearing the field lets a later Start store a new channel.
            channel = null;
        }
    }
}
