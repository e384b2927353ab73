/*
 * Keeps one FIFO queue per integer priority in a SortedList guarded by a single lock, and hands
 * out the highest priority first. A priority's queue is removed as soon as it empties, so every
 * key present holds at least one item. That lets Dequeue and Peek simply read the last key, and
 * lets DequeuePriority test only for the key. On an empty queue, the single-item methods return
 * null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace GenericTools
{
    public class PriorityQueueManager<T> where T : class
    {

        public delegate void newObjectEnqueuedEventHandlerDelegate();

        /// <summary>
        /// Raised inside the lock on every Enqueue. A handler that touches this instance from
        /// another thread blocks until the handler returns.
        /// </summary>
        public event newObjectEnqueuedEventHandlerDelegate newObjectQueued;

        private readonly object lockObject = new object();

        private readonly SortedList<int, Queue<T>> list = new SortedList<int, Queue<T>>();

        public int Count
        {
            get
            {
                lock (lockObject)
                {
                    // Sums every priority's queue on each call.
                    return list.Sum(keyValuePair => keyValuePair.Value.Count);
                }
            }
        }

        public void Enqueue(int priority, T item)
        {
            lock (lockObject)
            {
                if (!list.ContainsKey(priority))
                    list.Add(priority, new Queue<T>());
                list[priority].Enqueue(item);
                if (newObjectQueued != null)
                    newObjectQueued();
            }
        }

        public T Dequeue()
        {
            lock (lockObject)
            {
                T obj;
                if (list.Count > 0)
                {
                    // Last() is the highest key. For example, with priorities 1 and 5 present, the
                    // items at 5 leave first, in the order they were enqueued.
                    var item = list.Last();
                    obj = item.Value.Dequeue();
                    item = list.Last();
                    if (item.Value.Count == 0)
                    {
                        var sortedList = list;
                        item = list.Last();
                        sortedList.Remove(item.Key);
                    }
                    return obj;
                }
            }
            return null;
        }

        public T DequeuePriority(int priority)
        {
            lock (lockObject)
            {
                T obj;
                if (list.ContainsKey(priority))
                {
                    obj = list[priority].Dequeue();
                    if (list[priority].Count == 0)
                        list.Remove(priority);
                    return obj;
                }
            }
            return null;
        }

        public IEnumerable<T> DequeueAllPriority(int priority)
        {
            var items = new List<T>();
            lock (lockObject)
            {
                if (list.ContainsKey(priority))
                {
                    // DequeuePriority re-enters the same lock, which is allowed on the same
                    // thread. The loop ends once the last item removes the key.
                    while (list.ContainsKey(priority) && list[priority].Count > 0)
                    {
                        items.Add(DequeuePriority(priority));
                    }
                    return items;
                }
            }
            return items;
        }

        public T Peek()
        {
            lock (lockObject)
            {
                T obj;
                if (list.Count > 0)
                {
                    var item = list.Last();
                    obj = item.Value.Peek();
                    return obj;
                }
            }
            return null;
        }

        public IEnumerable<T> PeekAll()
        {
            var items = new List<T>();
            lock (lockObject)
            {
                foreach (var keyValuePair in list)
                {
                    // Lists the lowest priority first, the reverse of Dequeue order, and removes
                    // nothing.
                    items.AddRange(keyValuePair.Value.AsEnumerable());
                }
            }
            return items;
        }

        public IEnumerable<T> DequeueAll()
        {
            var items = new List<T>();

            lock (lockObject)
            {
                // Dequeue re-enters the lock and drains the highest priority first, so the list
                // comes out in Dequeue order.
                while (list.Count > 0)
                {
                    items.Add(Dequeue());
                }
            }
            return items;
        }
    }
}
