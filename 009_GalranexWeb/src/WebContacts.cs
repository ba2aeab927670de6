/*
 * Keeps a user's address book as a list of WebContact entries, loaded from and saved to a JSON
 * file with DataContractJsonSerializer. Edits are made in memory and find contacts by Uid; nothing
 * reaches disk until Save is called, and Save rewrites the whole file. The list also provides
 * sorting and HTML datalist suggestions for address entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Galranex.Web
{
    /// <summary>A user's webmail address book, kept as a JSON array in Contacts.json.</summary>
    [CollectionDataContract]
    public class WebContacts : List<WebContact>
    {
        public static WebContacts FromFile(string fileName)
        {
            // A missing or empty file gives an empty address book instead of a parse error; other
            // invalid JSON makes ReadObject throw.
            if (!File.Exists(fileName))
                return new WebContacts();
            using (var fs = File.OpenRead(fileName))
            {
                if (fs.Length == 0)
                    return new WebContacts();
                return (WebContacts)new DataContractJsonSerializer(typeof(WebContacts)).ReadObject(fs);
            }
        }

        public void Save(string fileName)
        {
            using (var ms = new MemoryStream())
            {
                // Serializing into memory first means the file is written only after serialization
                // succeeds, and WriteAllBytes then replaces any earlier content.
                new DataContractJsonSerializer(typeof(WebContacts)).WriteObject(ms, this);
                File.WriteAllBytes(fileName, ms.ToArray());
            }
        }

        public void AddContact(string name, string email, string notes)
        {
            // Each new contact gets a Guid in "N" format (32 hex digits, no dashes) as its Uid,
            // the key that UpdateContact and DeleteContact use.
            Add(new WebContact() { Uid = Guid.NewGuid().ToString("N"), Name = name, Email = email, Notes = notes });
        }

        public void UpdateContact(string uid, string name, string email, string notes)
        {
            // Find returns the first contact with this Uid; an unknown Uid throws instead of
            // changing nothing.
            WebContact contact = Find(c => c.Uid == uid);
            if (contact == null)
                throw new Exception("Contact " + uid + " was not found");
            contact.Name = name;
            contact.Email = email;
            contact.Notes = notes;
        }

        public void DeleteContact(string uid)
        {
            // RemoveAll deletes every contact with the Uid; if none was removed, the Uid was
            // unknown and an exception is thrown.
            if (RemoveAll(c => c.Uid == uid) == 0)
                throw new Exception("Contact " + uid + " was not found");
        }

        public void SortContacts(ContactSortBy sortBy, ContactSortOrder sortOrder)
        {
            Sort((a, b) =>
            {
                // Any sortBy other than Name sorts by email; both comparisons ignore case under
                // the current culture.
                int result = sortBy == ContactSortBy.Name
                    ? string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase)
                    : string.Compare(a.Email, b.Email, StringComparison.CurrentCultureIgnoreCase);
                // Descending negates the comparison; List.Sort is not stable, so contacts with
                // equal keys may change places.
                return sortOrder == ContactSortOrder.Ascending ? result : -result;
            });
        }

        /// <summary>Up to max contacts whose name or address contains src, as datalist options ("Name &lt;email&gt;")</summary>
        public string GetSuggestions(string src, int max)
        {
            var sb = new StringBuilder();
            int count = 0;
            foreach (WebContact contact in this)
            {
                // The limit is checked before each contact, so max 0 yields no options, while a
                // negative max never equals count and lets every match through.
                if (count == max)
                    break;
                if (contact.Name.IndexOf(src, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                    contact.Email.IndexOf(src, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    string address = contact.Name != "" ? contact.Name + " <" + contact.Email + ">" : contact.Email;
                    // HtmlEncode turns angle brackets and quotes into entities, so the text stays
                    // inside the value attribute.
                    sb.Append("<option value=\"" + WebUtility.HtmlEncode(address) + "\"></option>");
                    count++;
                }
            }
            return sb.ToString();
        }
    }
}
