/*
 * Transfer encodings; the alias members reuse earlier values, so NotEncoded equals None and _8bit
 * and EightBitMime equal EightBit.
 */
namespace Galranex.Internet
{

    public enum MimeEncoding
    {
        None,

        SevenBit,

        QuotedPrintable,

        Base64,

        EightBit,

        NotEncoded = None,

        _7bit = SevenBit,

        _8bit = EightBit,

        EightBitMime = EightBit,

        BinaryBase64 = Base64
    }
}
