/*
 * Declares custom greeting settings: text for the SMTP, POP3 and IMAP greetings and a header
 * parameter, flags for a file source and for including version and date-time, Load and Save by
 * file name, and Generate methods that each take an Assembly.
 */
using System.Reflection;

namespace Galranex.MailServer.SettingsInterfaces
{
    public interface ICustomGreetings
    {
        bool FromFile { get; set; }
        string SmtpGreeting { get; set; }
        string Pop3Greeting { get; set; }
        string ImapGreeting { get; set; }
        string HeaderParameter { get; set; }
        bool IncludeVersion { get; set; }
        bool IncludeDateTime { get; set; }
        void Load(string fileName);
        void Save(string fileName);
        string GenerateSmtpGreeting(Assembly assembly);
        string GeneratePop3Greeting(Assembly assembly);
        string GenerateImapGreeting(Assembly assembly);
        string GenerateHeaderParameter(Assembly assembly);
        /// <summary>
        /// Unlike the other Generate methods, GenerateWebGreeting has no matching stored property
        /// in this interface.
        /// </summary>
        string GenerateWebGreeting(Assembly assembly);
    }
}
