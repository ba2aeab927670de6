/*
 * Carries a UdpClient together with a remote IPEndPoint so both travel as one state value; the
 * properties just read and write the fields, which start out null.
 */
namespace Galranex.Internet
{
    using System.Net;
    using System.Net.Sockets;

    public class UdpState
    {

        public UdpClient Client
        {
            get
            {
                return client;
            }
            set
            {
                client = value;
            }
        }
        public IPEndPoint EndPoint
        {
            get
            {
                return endPoint;
            }
            set
            {
                endPoint = value;
            }
        }

        UdpClient client = null;
        IPEndPoint endPoint = null;
    }
}
