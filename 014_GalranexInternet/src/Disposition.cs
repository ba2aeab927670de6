/*
 * Three disposition choices: None (the default zero value), Inline and Attachment.
 */
namespace Galranex.Internet
{

    public enum Disposition
    {

        None,

        Inline,

        Attachment
    }
}
