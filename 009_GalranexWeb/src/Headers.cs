/*
 * Stores a request's headers keyed by name, matched exactly with case significant. Reading an
 * absent or null name returns null instead of throwing.
 */
using System.Collections.ObjectModel;

namespace Galranex.Web
{
    public class Headers : KeyedCollection<string, HeaderItem>
    {
        protected override string GetKeyForItem(HeaderItem item)
        {
            return item.Name;
        }

        public new HeaderItem this[string headerName]
        {
            get
            {
                if (headerName != null && Contains(headerName))
                    return base[headerName];
                else
                    return null;
            }
            set
            {
                // Assigning replaces any header of that name; assigning null only removes it.
                if (headerName != null && Contains(headerName))
                    Remove(headerName);
                if (value != null)
                    Add(value);
            }
        }

        public bool HasHeader(string headerName)
        {
            if (this[headerName] != null)
                return true;
            else
                return false;
        }
    }
}
