/*
 * Defines the outcome a post-processing handler reports for a message. The delegate's ref
 * parameters let the handler also replace the sender, recipients, message body and reply.
 */
using System.Collections.Generic;
using System.Text;

namespace Galranex.Plugins
{
    public enum PostProcessResult
    {
        Accept,
        Reject,
        Ignore
    }

    public delegate void PostProcessDelegate(object sender, string ipAddress, ref string mailFrom, ref List<string> rcptTo,
                                                    ref StringBuilder msgData, ref PostProcessResult postProcessResult, ref string reply);
}
