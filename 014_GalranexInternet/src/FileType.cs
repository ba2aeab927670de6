/*
 * Kinds of entry: directory, file or link, with Unknown as the default zero value.
 */
namespace Galranex.Internet
{

    public enum FileType
    {
        Unknown,

        Directory,

        File,

        Link
    }
}
