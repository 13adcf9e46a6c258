/*
 * A lock-guarded FIFO of objects where producers call Enqueue and consumers block until at least
 * one item is present. Dequeue takes one item, and DequeueAll drains every item queued at that
 * moment. Both wait in a loop on the same lock that Enqueue pulses.
 */
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace EvbeDex
{
    public class AsyncQueue
    {
        protected readonly ILog logger = LogManager.GetLogger(typeof(AsyncQueue));

        Queue<object> queue;

        readonly object queueLock;

        public AsyncQueue()
        {
            queue = new Queue<object>();

            queueLock = new object();
        }

        public void Enqueue(object obj)
        {
            lock (queueLock)
            {
                queue.Enqueue(obj);
                // Pulse wakes only one waiter. Because both consumers recheck the count in a while
                // loop, a thread that wakes to find another consumer already emptied the queue
                // simply waits again.
                Monitor.Pulse(queueLock);
            }
        }

        public List<object> DequeueAll()
        {
            lock (queueLock)
            {
                while (queue.Count == 0)
                {
                    Monitor.Wait(queueLock);
                }
                // The count is read under the lock, so no item can arrive mid-drain. For example,
                // with 3 items queued, the list holds exactly those 3 in FIFO order.
                int size = queue.Count;
                logger.Debug("Dequeuing " + size + " items");
                List<object> output = new List<object>();
                for (int i = 0; i < size; i++)
                {
                    output.Add(queue.Dequeue());
                }
                return output;
            }
        }

        public object Dequeue()
        {
            object output;
            lock (queueLock)
            {
                while (queue.Count == 0)
                {
                    Monitor.Wait(queueLock);
                }
                output = queue.Dequeue();
            }
            return output;
        }
    }
}
