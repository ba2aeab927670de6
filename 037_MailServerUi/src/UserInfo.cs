namespace MailServerUi
{
    /// <summary>The Tag of a user's item in the main window's users list.</summary>
    public class UserInfo
    {
        public string UserName { get; set; }
        public string DomainGroup { get; set; }
        public string ErrorMessage { get; set; } = "";

        public UserInfo(string userName, string domainGroup)
        {
            UserName = userName;
            DomainGroup = domainGroup;
        }
    }
}
