/*
 * Groups recipient addresses by domain. Each address is trimmed and unbracketed, and empty results
 * are dropped. Every remaining address is added as a DsnRecipient to the one DomainDeliveryItem
 * whose domain matches, and that item is created on first use.
 */
using System;
using System.Collections.Generic;
using Galranex.Internet;
using Galranex.MailServer.Utils;

namespace Galranex.Delivery
{
    /// <summary>
    /// A list of addresses grouped by domain, one DomainDeliveryItem per domain.
    /// </summary>
    public class DeliveryList
    {
        public List<DomainDeliveryItem> Items { get; } = new List<DomainDeliveryItem>();

        public int Count => Items.Count;

        public DeliveryList(IEnumerable<string> addresses)
        {
            foreach (string address in addresses)
                Add(address);
        }

        public void Add(string address)
        {
            string addr = StringUtils.Unbracket(address.Trim(), "<", ">").Trim();
            if (addr == "")
                return;
            string domain = StringUtils.PickDomain(addr);
            DomainDeliveryItem item = Items.Find(i => string.Compare(i.Domain, domain, StringComparison.OrdinalIgnoreCase) == 0);
            if (item == null)
            {
                item = new DomainDeliveryItem(domain);
                Items.Add(item);
            }
            item.Recipients.Add(new DsnRecipient(addr));
        }
    }
}
