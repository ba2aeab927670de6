/*
 * Declares the SMTP hooks a plugin exposes as settable delegates, one per stage (connect, MAIL
 * FROM, RCPT TO, post-processing), plus a read-only description.
 */
namespace Galranex.Plugins
{
    /// <summary>
    /// The ref parameters let a handler set reject and supply the reply text, which the invoker
    /// reads back after the call.
    /// </summary>
    public delegate void AfterConnectDelegate(object sender, string ipAddress, ref bool reject, ref string reply);
    public delegate void AfterMailFromDelegate(object sender, string ipAddress, string mailFrom, ref bool reject, ref string reply);
    public delegate void AfterRcptToDelegate(object sender, string ipAddress, string rcptTo, bool isLocal, ref bool reject, ref string reply);

    public interface ISmtpPlugin
    {
        AfterConnectDelegate AfterConnect { get; set; }
        AfterMailFromDelegate AfterMailFrom { get; set; }
        AfterRcptToDelegate AfterRcptTo { get; set; }
        PostProcessDelegate PostProcess { get; set; }
        string Description { get; }
    }
}
