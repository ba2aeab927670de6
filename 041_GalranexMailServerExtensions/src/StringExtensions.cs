/*
 * Exposes string and exception helpers as extension methods, each passing its arguments as-is to
 * the same-named StringUtils method and returning that result, so their behaviour is defined by
 * StringUtils.
 */
using Galranex.MailServer.Utils;

namespace Galranex.MailServer.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Callers that omit fileName pass false through to StringUtils.NormalizePath.
        /// </summary>
        public static string NormalizePath(this string folderName, bool fileName = false)
        {
            return StringUtils.NormalizePath(folderName, fileName);
        }

        public static string GetSoundexForSentence(this string data)
        {
            return StringUtils.GetSoundexForSentence(data);
        }

        public static string PickUserName(this string address)
        {
            return StringUtils.PickUserName(address);
        }

        public static string PickDomain(this string address)
        {
            return StringUtils.PickDomain(address);
        }

        /// <summary>
        /// Extends System.Exception rather than string, despite living in this class.
        /// </summary>
        public static string GetExtendedExceptionMessage(this System.Exception ex)
        {
            return StringUtils.GetExtendedExceptionMessage(ex);
        }
    }
}
