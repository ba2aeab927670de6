/*
 * Holds one delivery's settings: recipient, sender, server address and port, plus a list of email
 * file paths, each kept in a private field behind a get/set property with no checks.
 */
using System.Collections.Generic;
using System.Linq;

namespace MailServerUi
{
    class ArchiverDeliveryItem
    {
        string recipient = "";
        string from = "";
        string serverAddress = "";
        int port = 25;
        /// <summary>
        /// Starts empty and the constructor leaves it alone, so callers add paths through
        /// EmailFiles; its setter replaces the whole list.
        /// </summary>
        List<string> emailFiles = new List<string>();

        public ArchiverDeliveryItem(string recipient, string from, string serverAddress, int port)
        {
            this.recipient = recipient;
            this.from = from;
            this.serverAddress = serverAddress;
            this.port = port;
        }

        public string Recipient
        {
            get { return recipient; }
            set { recipient = value; }
        }

        public string From
        {
            get { return from; }
            set { from = value; }
        }

        public string ServerAddress
        {
            get { return serverAddress; }
            set { serverAddress = value; }
        }

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        public List<string> EmailFiles
        {
            get { return emailFiles; }
            set { emailFiles = value; }
        }
    }
}
