/*
 * Holds one record number and text value; RecNo -1 marks an unsaved entry.
 */
namespace MailServerUi;

public class IPPair
{
    public int RecNo
    {
        get;
        set;
    } = -1;

    public string Data
    {
        get;
        set;
    } = "";

    public DataStatus Status
    {
        get;
        set;
    } = DataStatus.Unchanged;
}
