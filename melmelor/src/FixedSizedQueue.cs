/*
 * A ConcurrentQueue that, after each Enqueue, drops its oldest items under a lock until Count is
 * at most Limit.
 */
namespace melmelor
{
    using System.Collections.Concurrent;

    public class FixedSizedQueue<T>
    {
        ConcurrentQueue<T> q = new ConcurrentQueue<T>();
        private object lockObject = new object();

        /// <summary>
        /// Defaults to 0, which empties the queue on every Enqueue.
        /// </summary>
        public int Limit { get; set; }
        public void Enqueue(T obj)
        {
            q.Enqueue(obj);
            lock (lockObject)
            {
                T overflow;
                while (q.Count > Limit && q.TryDequeue(out overflow)) ;
            }
        }
    }
}
