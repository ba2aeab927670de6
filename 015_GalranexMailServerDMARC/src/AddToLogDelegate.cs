/*
 * Declares a callback type that takes one message string and returns nothing.
 */
using System.Data.OleDb;
using System.Net.Sockets;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;
using Galranex.MailServer.DKIM;
using Microsoft.Win32;

namespace Galranex.MailServer.DMARC
{
    public delegate void AddToLogDelegate(string msg);
}
