/*
 * Holds one Dnsbl row for editing; RecNo -1 marks an entry not yet stored, which SaveDnsblAsync
 * inserts rather than updates.
 */
namespace MailServerUi;

public class DnsblRecord
{
    public int RecNo
    {
        get;
        set;
    } = -1;

    public bool Enabled
    {
        get;
        set;
    } = false;

    public string LookupDomain
    {
        get;
        set;
    } = "";

    public string Answer
    {
        get;
        set;
    } = "";

    public bool UseTxtRecords
    {
        get;
        set;
    } = false;

    public DataStatus Status
    {
        get;
        set;
    } = DataStatus.Unchanged;
}
