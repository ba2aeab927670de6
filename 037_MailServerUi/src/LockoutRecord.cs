/*
 * Holds one LockedOut row; a new record is unsaved (RecNo -1), and its expiry defaults to one day
 * after the object is created, in local time.
 */
using System;

namespace MailServerUi;

public class LockoutRecord
{
    public int RecNo
    {
        get;
        set;
    } = -1;

    public string IPAddress
    {
        get;
        set;
    } = "";

    public DateTime Expires
    {
        get;
        set;
    } = DateTime.Now.AddDays(1d);

    public DataStatus Status
    {
        get;
        set;
    } = DataStatus.Unchanged;
}
