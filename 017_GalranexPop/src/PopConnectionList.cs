using System.Collections.Generic;

namespace Galranex.Pop
{
    #region Classes
    /// <summary>
    /// A list of POP server connection processors.
    /// </summary>
    public class PopConnectionList : List<PopProcessor>
    {
    }
    #endregion
}
