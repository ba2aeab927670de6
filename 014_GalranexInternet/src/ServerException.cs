using System;

namespace Galranex.Internet
{
    /// <summary>
    /// A negative reply of a server; the message starts with the reply code (e.g. "550 ...").
    /// </summary>
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An SMTP error after which the message cannot be delivered to this server at all.
    /// </summary>
    public class FatalSmtpException : Exception
    {
        public FatalSmtpException(string message) : base(message)
        {
        }
    }
}
