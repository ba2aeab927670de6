/*
 * Declares an application exception type that carries only a message.
 */
using System;

namespace Galranex.Internet
{
    public class MimeException : ApplicationException
    {
        public MimeException(string message) : base(message)
        {
        }
    }
}
