/*
 * Exception type carrying only a message, used to signal a syntax error.
 */
using System;

namespace Galranex.AbstractServices
{
    public class SyntaxErrorException : Exception
    {
        public SyntaxErrorException(string msg) : base(msg) { }
    }
}
