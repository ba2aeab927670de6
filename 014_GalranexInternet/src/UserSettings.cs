/*
 * Keeps a user's settings with the password stored only in encrypted form, and renders them as
 * CRLF-separated key=value lines.
 */
namespace Galranex.Internet
{
    using System;

    public class UserSettings
    {


        /// <summary>
        /// Decrypts on each read and encrypts on each write, so the backing field holds the
        /// encrypted form.
        /// </summary>
        public string Password
        {
            get
            {
                return EncDec.Decrypt(password);
            }
            set
            {
                password = EncDec.Encrypt(value);
            }
        }

        public override string ToString()
        {
            string str = "";
            str = str + "UserName=" + UserName + "\r\n";
            // Uses the encrypted field, so the text does not expose the decrypted password.
            str = str + "Password=" + password + "\r\n";
            str = str + "RealName=" + RealName + "\r\n";
            str = str + "ReturnAddress=" + ReturnAddress + "\r\n";
            str = str + "PageSize=" + PageSize.ToString() + "\r\n";
            str = str + "TimeZone=" + TimeZone + "\r\n";
            // The last line has no trailing CRLF.
            str = str + "SentItems=" + SentItems;

            return str;
        }
        public string UserName = "";      // user name
        internal string password = "";      // password (encrypted to string)
        public string RealName = "";
        public string ReturnAddress = "";
        public int PageSize = 0;

        public string TimeZone = "+00:00";

        public string SentItems = "Sent Items";

    }
}
