namespace Galranex.Internet
{

    public enum MimeEncoding
    {
        None,

        SevenBit,

        Base64,

        QuotedPrintable,

        EightBit
    }
}
