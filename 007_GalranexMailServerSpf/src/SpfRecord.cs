namespace Galranex.MailServer.Spf
{
    /// <summary>
    /// The SPF record of a domain. Only named by the alias in 011 SmtpProcessor.Headers.cs; no caller uses members of it.
    /// </summary>
    public class SpfRecord
    {
    }
}
