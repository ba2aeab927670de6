namespace MailServerUi
{
    /// <summary>What happened to a list row since it was read from the database.</summary>
    public enum DataStatus
    {
        Unchanged,
        Added,
        Edited,
        Deleted
    }
}
