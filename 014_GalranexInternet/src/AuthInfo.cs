/*
 * Pairs a user name with a password for SMTP authentication; the only constructor takes both and
 * stores them as given, replacing the empty-string defaults.
 */
namespace Galranex.Internet
{
    /// <summary>
    /// Credentials for SMTP authentication.
    /// </summary>
    public class AuthInfo
    {
        public string UserName { get; set; } = "";

        public string Password { get; set; } = "";

        public AuthInfo(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }
    }
}
