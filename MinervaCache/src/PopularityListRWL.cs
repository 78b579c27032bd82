using System;
using System.Collections.Generic;
using System.Threading;

namespace MinervaCache
{
    /// <summary>
    /// Size-bounded list ordered by the time each key was added, guarded by a reader/writer lock.
    /// The derived class assigns dic, with the key comparer it needs, and maxPoolSize.
    /// </summary>
    public class PopularityListRWL<TKey, TValue>
    {
        protected Dictionary<TKey, TValue> dic;
        protected int maxPoolSize;

        // Least recently added first; nodes finds a key's place with dic's own comparer.
        private LinkedList<KeyValuePair<TKey, TValue>> linkedList = new LinkedList<KeyValuePair<TKey, TValue>>();
        private Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> nodes;
        private ReaderWriterLockSlim rwl = new ReaderWriterLockSlim();

        public delegate void PopularityMaxEventHandler();

        /// <summary>
        /// Raised, outside the lock, when an Add brings Count to maxPoolSize.
        /// </summary>
        public event PopularityMaxEventHandler OnPopularityMax;

        public int Count
        {
            get
            {
                rwl.EnterReadLock();
                try { return dic.Count; }
                finally { rwl.ExitReadLock(); }
            }
        }

        public void Add(TKey key, TValue value)
        {
            bool max;
            rwl.EnterWriteLock();
            try
            {
                if (nodes == null)
                    nodes = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(dic.Comparer);
                RemoveLocked(key);
                nodes.Add(key, linkedList.AddLast(new KeyValuePair<TKey, TValue>(key, value)));
                dic.Add(key, value);
                max = dic.Count >= maxPoolSize;
            }
            finally
            {
                rwl.ExitWriteLock();
            }

            if (max && OnPopularityMax != null)
                OnPopularityMax();
        }

        public void Remove(TKey key)
        {
            rwl.EnterWriteLock();
            try { RemoveLocked(key); }
            finally { rwl.ExitWriteLock(); }
        }

        private void RemoveLocked(TKey key)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (nodes != null && nodes.TryGetValue(key, out node))
            {
                linkedList.Remove(node);
                nodes.Remove(key);
                dic.Remove(key);
            }
        }

        public bool ContainsKey(TKey key)
        {
            rwl.EnterReadLock();
            try { return dic.ContainsKey(key); }
            finally { rwl.ExitReadLock(); }
        }

        /// <summary>
        /// The values, least recently added first, as they were when the call began; the lock is not
        /// held while the caller walks them, so it may add and remove meanwhile.
        /// </summary>
        public IEnumerable<TValue> GetValueEnumerator()
        {
            List<TValue> values = new List<TValue>();
            rwl.EnterReadLock();
            try
            {
                foreach (KeyValuePair<TKey, TValue> pair in linkedList)
                    values.Add(pair.Value);
            }
            finally
            {
                rwl.ExitReadLock();
            }
            return values;
        }
    }
}
