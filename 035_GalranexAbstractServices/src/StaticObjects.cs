/*
 * Process-wide static values; Expires starts at DateTime.MinValue and PgmId at -1.
 */
using System;

namespace Galranex.AbstractServices
{
    public static class StaticObjects
    {
        public static DateTime Expires = DateTime.MinValue;
        public static bool LicenseIsSigned = true;
        public static int PgmId = -1;
    }
}
