/*
 * Two plain holder classes each pair a stream with a ManualResetEvent and an exception slot; the
 * receive variant adds a byte count, and every field is public and writable.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Net.Security;
using Galranex.MailServer.SettingsInterfaces;
using Galranex.Internet;

namespace Galranex.AbstractServices
{
    #region Classes for async I/O
    internal class SslStateObject
    {
        public SslStream stream = null;
        public ManualResetEvent doneEvent = null;
        /// <summary>
        /// Stays null unless code outside the constructor assigns a caught exception.
        /// </summary>
        public Exception ex = null;

        public SslStateObject(SslStream stream, ManualResetEvent doneEvent)
        {
            this.stream = stream;
            this.doneEvent = doneEvent;
        }
    }

    internal class DataReceiveStateObject
    {
        public Stream stream = null;
        public ManualResetEvent doneEvent = null;
        public Exception ex = null;
        /// <summary>
        /// Starts at zero, since the constructor leaves it unset.
        /// </summary>
        public int BytesRead = 0;

        public DataReceiveStateObject(Stream stream, ManualResetEvent doneEvent)
        {
            this.stream = stream;
            this.doneEvent = doneEvent;
        }
    }
    #endregion
}
