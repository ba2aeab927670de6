/*
 * Gives a list of ImapProcessor objects its own type, adding no members.
 */
using System.Collections.Generic;

namespace Galranex.Imap
{
    /// <summary>
    /// All behavior, including accepting null and duplicate entries, comes from List.
    /// </summary>
    public class ImapConnectionList : List<ImapProcessor>
    { }
}
