/*
 * Enumerations for flag states, contact sort keys and sort direction; members take default values
 * counting up from zero.
 */
namespace Galranex.Web
{
    public enum Flags
    {
        Undefined,
        Seen,
        Unseen,
        Flagged,
        Unflagged,
        Deleted,
        Undeleted
    }

    public enum ContactSortBy
    {
        Name,
        Email
    }

    public enum ContactSortOrder
    {
        Ascending,
        Descending
    }
}
