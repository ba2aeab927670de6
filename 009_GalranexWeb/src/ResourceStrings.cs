/*
 * Holds the user-visible texts of webmail replies as settable string properties whose initializers
 * are the English defaults. Load returns those defaults when the file is absent and otherwise
 * deserializes the file with XmlSerializer. Because the serializer constructs the object first,
 * any element the file omits keeps its default.
 */
using System.IO;
using System.Xml.Serialization;

namespace Galranex.Web
{
    /// <summary>
    /// Texts of the webmail replies, read from WebPath/resourcestrings.xml (an element per string; missing ones keep the English text).
    /// </summary>
    [XmlRoot("ResourceStrings")]
    public class ResourceStrings
    {
        public string KB { get; set; } = "KB";
        /// <summary>
        /// Texts ending in ": " or a space are prefixes; keep that ending in translations so that
        /// text following them stays separated.
        /// </summary>
        public string To { get; set; } = "To: ";
        public string NoContacts { get; set; } = "There are no contacts.";
        public string EditContact { get; set; } = "Edit";
        public string DeleteContact { get; set; } = "Delete";
        public string ContactEmailIsRequired { get; set; } = "Email address is required.";
        public string ContactAddedSuccess { get; set; } = "Contact has been added.";
        public string ContactAddedError { get; set; } = "Error adding contact";
        public string ContactUpdateError { get; set; } = "Error updating contact";
        public string ContactDeleteError { get; set; } = "Error deleting contact";
        public string UserProfileUpdateSuccess { get; set; } = "User profile has been updated.";
        public string UserProfileUpdateError { get; set; } = "Error updating user profile: ";
        public string PasswordChangeSuccess { get; set; } = "Password has been changed.";
        public string PasswordChangeError { get; set; } = "Error changing password: ";
        public string AutoresponderCannotBeEnabled { get; set; } = "Autoresponder cannot be enabled: the user has no return address.";
        public string AutoresponderUpdateSuccess { get; set; } = "Autoresponder settings have been updated.";
        public string AutoresponderUpdateError { get; set; } = "Error updating autoresponder: ";

        public static ResourceStrings Load(string fileName)
        {
            // A missing file is not an error; every string then keeps its default.
            if (!File.Exists(fileName))
                return new ResourceStrings();
            using (var reader = new StreamReader(fileName))
            {
                // Malformed XML, or a root element other than ResourceStrings as set by XmlRoot,
                // makes Deserialize throw InvalidOperationException, which reaches the caller.
                return (ResourceStrings)new XmlSerializer(typeof(ResourceStrings)).Deserialize(reader);
            }
        }
    }
}
