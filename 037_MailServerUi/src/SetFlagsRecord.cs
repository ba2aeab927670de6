/*
 * Groups a list of integer UIDs, empty at first, with six boolean flags that all start false; the
 * class only stores these values.
 */
using System.Collections.Generic;

namespace MailServerUi
{
    internal class SetFlagsRecord
    {
        public List<int> Uids { get; set; } = new List<int>();

        public bool Answered { get; set; } = false;

        public bool Deleted { get; set; } = false;

        public bool Draft { get; set; } = false;

        public bool Flagged { get; set; } = false;

        public bool Recent { get; set; } = false;

        public bool Seen { get; set; } = false;
    }
}
