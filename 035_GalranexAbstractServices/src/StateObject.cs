/*
 * Groups an SslStream, a ManualResetEvent and an exception slot so one object carries all three
 * together.
 */
using System;
using System.Net.Security;
using System.Threading;

namespace Galranex.AbstractServices
{
    class StateObject
    {
        public SslStream sslStream = null;
        public ManualResetEvent doneEvent = null;
        /// <summary>
        /// Starts null, and the constructor leaves it unset.
        /// </summary>
        public Exception ex = null;

        public StateObject(SslStream sslStream, ManualResetEvent doneEvent)
        {
            this.sslStream = sslStream;
            this.doneEvent = doneEvent;
        }
    }
}
