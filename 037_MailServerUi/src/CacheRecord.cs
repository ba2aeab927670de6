/*
 * Holds one AddressValidationCache row in memory; RecNo -1 marks an unsaved entry, and the default
 * Result of -1 displays as "???".
 */
using System;

namespace MailServerUi;

public class CacheRecord
{
    public int RecNo
    {
        get;
        set;
    } = -1;

    public string Address
    {
        get;
        set;
    } = "";

    public DateTime Expires
    {
        get;
        set;
    } = DateTime.Now;

    public int Result
    {
        get;
        set;
    } = -1;

    public DataStatus Status
    {
        get;
        set;
    } = DataStatus.Unchanged;
}
