/*
 * Holds one MX answer: its preference (lower values are tried first), the exchanger's host name
 * and the TTL; ToString gives for example "10 mx.example".
 */
using System;

namespace Galranex.Internet
{
    /// <summary>
    /// A mail exchanger (MX) record.
    /// </summary>
    public class MXRecord
    {
        public int Preference { get; set; }

        public string Exchanger { get; set; } = "";

        public int Ttl { get; set; }

        public MXRecord(int preference, string exchanger, int ttl)
        {
            Preference = preference;
            Exchanger = exchanger;
            Ttl = ttl;
        }

        public override string ToString()
        {
            return String.Format("{0} {1}", Preference, Exchanger);
        }
    }
}
