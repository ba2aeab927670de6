namespace Galranex.MailServer.Utils
{
    // Named by an alias in 011 SmtpProcessor.Headers.cs; no member of it is called
    public static class ProcessUtils
    {
    }
}
