/*
 * Server families Unix and Dos, with Unknown as the default zero value.
 */
namespace Galranex.Internet
{

    public enum ServerType
    {

        Unknown,

        Unix,

        Dos
    }
}
