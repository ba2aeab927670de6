using System;
using System.Collections.Generic;

namespace Galranex.Internet
{
    /// <summary>
    /// The sub items of a multipart MIME item.
    /// </summary>
    [Serializable]
    public class MimeItems : List<MimeItem>
    {
        public MimeItems()
        {
        }

        public MimeItems(MimeItem owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// The multipart item that holds this collection.
        /// </summary>
        public MimeItem Owner { get; }
    }
}
