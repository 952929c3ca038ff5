/*
 * Keeps at most Limit items by dropping the oldest before each add; the hiding Enqueue is skipped
 * when called through a Queue<T> reference.
 */
using System.Collections.Generic;

namespace AutomationProject
{
    public class LimitedQueue<T> : Queue<T>
    {
        public int Limit { get; set; }
        public LimitedQueue(int limit) : base(limit)
        {
            Limit = limit;
        }

        public new void Enqueue(T item)
        {
            while (Count >= Limit)
            {
                Dequeue();
            };
            base.Enqueue(item);
        }
    }
}
