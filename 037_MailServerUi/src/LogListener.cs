using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MailServerUi
{
    /// <summary>
    /// Receives the live log that the services send as UDP datagrams to 127.0.0.1:UdpLink
    /// (yyMMddHHmmss + text, UTF-8) and hands each one to the callback. Run is the thread's body; Cancel ends it.
    /// </summary>
    public class LogListener
    {
        private readonly UpdateLogDelegate onLog;
        private readonly int udpPort;
        private volatile bool cancelled = false;
        private UdpClient client = null;

        public LogListener(UpdateLogDelegate onLog, int udpPort)
        {
            this.onLog = onLog;
            this.udpPort = udpPort;
        }

        public void Run()
        {
            try
            {
                client = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                while (!cancelled)
                {
                    byte[] data = client.Receive(ref remote);
                    if (data.Length > 0)
                        onLog(this, Encoding.UTF8.GetString(data));
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                if (!cancelled)
                    onLog(this, DateTime.Now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) +
                        "Live log: cannot receive on UDP port " + udpPort + ": " + ex.Message);
            }
            finally
            {
                if (client != null) client.Close();
            }
        }

        public void Cancel()
        {
            cancelled = true;
            if (client != null) client.Close();
        }
    }
}
