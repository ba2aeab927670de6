using System;
using Microsoft.AspNetCore.StaticFiles;

namespace Galranex.Internet
{
    /// <summary>
    /// This class is designed to reference a MIME types.
    /// </summary>
    public class MimeInfo
    {
        /// <summary>
        /// This method is returning the extension for the following Content Type.
        /// </summary>
        /// <param name="contentType">Content-Type of file.</param>
        /// <returns>Extension of the file.</returns>
        public static string GetExtensionForContentType(string contentType)
        {
            return "bin";
        }

        /// <summary>
        /// This method is returning Content-Type for file extension.
        /// </summary>
        /// <param name="fileName">Path and name of the file.</param>
        /// <returns>Description of Content-Type.</returns>
        public static string GetContentType(string fileName)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // A content type is resolved only from the file extension, never from the file
            // contents.
            var contentTypeProvider = new FileExtensionContentTypeProvider();
#pragma warning restore CS0618 // Type or member is obsolete
            contentTypeProvider.TryGetContentType(fileName, out var contentType);

            // Unknown extensions make TryGetContentType return false with a null result, so
            // generic binary is used.
            return contentType ?? "application/octet-stream";
        }
    }
}
