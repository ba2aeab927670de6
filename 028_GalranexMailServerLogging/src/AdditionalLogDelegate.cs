/*
 * Declares the callback signature for mirroring each written log line.
 */
namespace Galranex.MailServer.Logging
{
    public delegate void AdditionalLogDelegate(object sender, string msg);
}
