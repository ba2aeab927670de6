using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Galranex.MailServer.Utils
{
    public static class NetUtils
    {
        // True when the address is bound to one of this machine's interfaces ("Same as Incoming" is always ours)
        public static bool IpAddressBelongsToUs(string ipAddress)
        {
            if (string.Compare(ipAddress, "Same as Incoming", true) == 0)
                return true;
            IPAddress addr;
            if (string.IsNullOrEmpty(ipAddress) || !IPAddress.TryParse(ipAddress.Trim(), out addr))
                return false;
            if (IPAddress.IsLoopback(addr))
                return true;
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                {
                    // compared by bytes: an IPv6 link-local address matches with or without its scope id
                    if (ua.Address.AddressFamily == addr.AddressFamily &&
                        ua.Address.GetAddressBytes().SequenceEqual(addr.GetAddressBytes()))
                        return true;
                }
            }
            return false;
        }
    }
}
