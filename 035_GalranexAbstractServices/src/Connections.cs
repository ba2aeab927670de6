/*
 * Keeps a process-wide list of active processors for each protocol. ConnList wraps adds and
 * removes in a per-list lock so connection threads can register and unregister concurrently.
 */
using System.Collections.Generic;

namespace Galranex.AbstractServices
{
    public static class Connections
    {
        public static ConnList Smtp   = new ConnList();
        public static ConnList SecSmtp = new ConnList();
        public static ConnList Pop    = new ConnList();
        public static ConnList Imap   = new ConnList();
        public static ConnList Web    = new ConnList();

        public static int GetTotalConnections()
        {
            // Each Count is read without taking that list's lock, so the sum is only a momentary
            // figure.
            return Smtp.Count + SecSmtp.Count + Pop.Count + Imap.Count + Web.Count;
        }
    }

    public class ConnList : List<AbstractProcessor>
    {
        /// <summary>
        /// Public, so code that enumerates a list can lock the same object that SafeAdd and
        /// SafeRemove use.
        /// </summary>
        public readonly object LockObject = new object();
            
        public void SafeAdd(AbstractProcessor processor)
        {
            lock (LockObject)
            {
                this.Add(processor);
            }
        }

        public void SafeRemove(AbstractProcessor processor)
        {
            lock (LockObject)
            {
                this.Remove(processor);
            }
        }
    }
}
