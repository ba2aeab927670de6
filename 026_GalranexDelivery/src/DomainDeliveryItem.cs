/*
 * Collects the recipients of one message at one domain; ToString joins their addresses with ", "
 * for display.
 */
using System.Collections.Generic;
using Galranex.Internet;

namespace Galranex.Delivery
{
    /// <summary>
    /// The recipients of one message at one domain.
    /// </summary>
    public class DomainDeliveryItem
    {
        public string Domain { get; set; } = "";

        public DsnRecipientList Recipients { get; set; } = new DsnRecipientList();

        public DomainDeliveryItem(string domain)
        {
            Domain = domain;
        }

        public override string ToString()
        {
            var addresses = new List<string>();
            foreach (DsnRecipient recipient in Recipients)
                addresses.Add(recipient.Address);
            // An empty recipient list gives an empty string.
            return string.Join(", ", addresses);
        }
    }
}
