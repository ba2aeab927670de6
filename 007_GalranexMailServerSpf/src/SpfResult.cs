/*
 * Outcome codes of an SPF evaluation, returned by SpfHandler.check_host.
 */
namespace Galranex.MailServer.Spf
{
    public enum SpfResult
    {
        Neutral,
        Pass,
        Fail,
        SoftFail,
        None,
        TempError,
        PermError
    };
}
