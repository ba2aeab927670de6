using System;
using System.Net;
using System.Net.Sockets;

namespace Galranex.Internet
{
    /// <summary>
    /// Address range tests for IP filters and SPF: "address/prefix-length" ranges (IPv4 and IPv6).
    /// </summary>
    public class CIDRProcessor
    {
        private static readonly string[] localRanges =
        {
            "10.0.0.0/8", "172.16.0.0/12", "192.168.0.0/16", "127.0.0.0/8", "169.254.0.0/16", "0.0.0.0/32",
            "::1/128", "fc00::/7", "fe80::/10", "::/128"
        };

        /// <summary>
        /// True when ipAddress lies in the range cidr ("a.b.c.d/n"; an address without "/n" is that one address).
        /// </summary>
        public static bool InRange(string cidr, string ipAddress)
        {
            IPAddress ip;
            if (!IPAddress.TryParse((ipAddress ?? "").Trim(), out ip)) return false;
            return InRange(cidr, ip);
        }

        public static bool InRangeIPv6(string cidr, string ipAddress)
        {
            return InRange(cidr, ipAddress);
        }

        private static bool InRange(string cidr, IPAddress ip)
        {
            if (string.IsNullOrEmpty(cidr)) return false;
            string[] parts = cidr.Trim().Split('/');
            IPAddress network;
            if (!IPAddress.TryParse(parts[0].Trim(), out network)) return false;
            if (ip.IsIPv4MappedToIPv6 && network.AddressFamily == AddressFamily.InterNetwork) ip = ip.MapToIPv4();
            if (network.AddressFamily != ip.AddressFamily) return false;
            byte[] a = network.GetAddressBytes(), b = ip.GetAddressBytes();
            int bits = a.Length * 8;
            if (parts.Length > 1 && (!int.TryParse(parts[1].Trim(), out bits) || bits < 0 || bits > a.Length * 8)) return false;
            for (int i = 0; i < a.Length && bits > 0; i++, bits -= 8)
            {
                int mask = bits >= 8 ? 0xFF : (0xFF << (8 - bits)) & 0xFF;
                if ((a[i] & mask) != (b[i] & mask)) return false;
            }
            return true;
        }

        /// <summary>
        /// True for loopback, private and link-local addresses (an IPAddress or its string).
        /// </summary>
        public static bool IsLocalAddress(object address)
        {
            IPAddress ip = address as IPAddress;
            if (ip == null && !IPAddress.TryParse(Convert.ToString(address).Trim(), out ip)) return false;
            if (ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
            foreach (string range in localRanges)
            {
                if (InRange(range, ip)) return true;
            }
            return false;
        }

        /// <summary>
        /// Writes an IPv6 address in full: eight groups of four hex digits ("2001:0db8:0000:...").
        /// </summary>
        public static string ExpandIPv6Address(string address)
        {
            IPAddress ip = IPAddress.Parse(address.Trim());
            if (ip.AddressFamily == AddressFamily.InterNetwork) ip = ip.MapToIPv6();
            byte[] b = ip.GetAddressBytes();
            var groups = new string[8];
            for (int i = 0; i < 8; i++) groups[i] = b[2 * i].ToString("x2") + b[2 * i + 1].ToString("x2");
            return string.Join(":", groups);
        }
    }
}
