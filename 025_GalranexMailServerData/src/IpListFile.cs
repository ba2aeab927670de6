/*
 * Reads a text file of IP addresses, CIDR ranges or host names into a list of strings when the
 * object is built, and tests whether an address falls inside any of them. Host names are resolved
 * through DNS at load time, so only addresses are stored. IsMatch gives every entry a prefix
 * length and passes it to CIDRProcessor.InRange.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;

using Galranex.Internet;

namespace Galranex.MailServer.Data
{
    public class IpListFile
    {
        private string fileName = "";
        private List<string> list = new List<string>();

        public IpListFile(string fileName)
        {
            this.fileName = fileName;
            // The file is read only here, so later edits to it are not seen by this instance.
            Load();
        }

        public bool HasData
        {
            get { return list.Count > 0; }
        }

        private void Load()
        {
            if (File.Exists(fileName))
            {
                using (StreamReader sr = new StreamReader(fileName))
                {
                    while (true)
                    {
                        string str = sr.ReadLine();
                        if (str == null)
                            break;

                        // Empty lines are skipped, but a line holding only spaces is still parsed.
                        if (str != "")
                            AddAddresses(list, str);
                    }
                }
            }
        }

        private void AddAddresses(List<string> list, string str)
        {
            string addrStr = str;
            int cidrLength = -1;

            int slashPos = addrStr.IndexOf("/");
            if (slashPos > -1)
            {
                addrStr = str.Substring(0, slashPos);
                // A non-numeric suffix makes Convert.ToInt32 throw outside any try, so the
                // exception leaves the constructor.
                cidrLength = Convert.ToInt32(str.Substring(slashPos + 1));
            }

            if (IpUtils.IpAddressOk(addrStr))
            {
                list.Add(MakeHostString(addrStr, cidrLength));
            }
            else
            {
                // A DNS failure is swallowed and the name adds no entries; any prefix given with a
                // name is applied to each resolved address.
                try
                {
                    IPAddress[] addrs = Dns.GetHostAddresses(addrStr);
                    foreach (IPAddress addr in addrs)
                        list.Add(MakeHostString(addr.ToString(), cidrLength));
                }
                catch
                {
                }
            }
        }

        private string MakeHostString(string host, int cidrLength)
        {
            if (cidrLength == -1)
                return host;
            else
                return string.Format("{0}/{1}", host, cidrLength);
        }

        public bool IsMatch(string ipAddressStr)
        {
            foreach (string s in list)
            {
                string host = s;
                int cidrLength = s.Contains(":") ? 128 : 32;

                int slashPos = host.IndexOf("/");
                if (slashPos > -1)
                {
                    host = s.Substring(0, slashPos);
                    cidrLength = Convert.ToInt32(s.Substring(slashPos + 1, s.Length- slashPos - 1));
                }

                if (CIDRProcessor.InRange(host + "/" + cidrLength.ToString(), ipAddressStr))
                    return true;
            }

            return false;
        }
    }
}
