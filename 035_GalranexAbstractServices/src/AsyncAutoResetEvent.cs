/*
 * Provides an awaitable auto-reset event. Set releases exactly one waiter, or stores a single
 * signal when nobody is waiting. Waiters are released in first-in, first-out order, and every
 * state change happens under a lock on the queue.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galranex.AbstractServices
{
    public class AsyncAutoResetEvent
    {
        private static readonly Task s_completed = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> m_waits = new Queue<TaskCompletionSource<bool>>();
        /// <summary>
        /// A Set with no waiter stores one signal here; repeated Sets do not add more.
        /// </summary>
        private bool m_signaled;

        public Task WaitAsync()
        {
            lock (m_waits)
            {
                if (m_signaled)
                {
                    m_signaled = false;
                    return s_completed;
                }
                else
                {
                    var tcs = new TaskCompletionSource<bool>();
                    m_waits.Enqueue(tcs);
                    return tcs.Task;
                }
            }
        }

        public void Set()
        {
            TaskCompletionSource<bool> toRelease = null;

            lock (m_waits)
            {
                if (m_waits.Count > 0) toRelease = m_waits.Dequeue();
                else if (!m_signaled) m_signaled = true;
            }

            toRelease?.SetResult(true);
        }
    }
}
