using System.Runtime.Serialization;

namespace Galranex.Web
{
    /// <summary>An entry of a user's webmail address book (Contacts.json in the user root).</summary>
    [DataContract]
    public class WebContact
    {
        [DataMember(Name = "uid")]
        public string Uid { get; set; } = "";

        [DataMember(Name = "name")]
        public string Name { get; set; } = "";

        [DataMember(Name = "email")]
        public string Email { get; set; } = "";

        [DataMember(Name = "notes")]
        public string Notes { get; set; } = "";
    }
}
