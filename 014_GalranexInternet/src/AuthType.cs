/*
 * Two authentication choices; Login, the zero value, is the default.
 */
namespace Galranex.Internet
{

    public enum AuthType
    {

        Login,

        Plain
    }
}
