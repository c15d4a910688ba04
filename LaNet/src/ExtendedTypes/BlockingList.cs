/*
 * Wraps a private List<T> so that every IList<T> member runs under the one private lock object,
 * making each single call atomic; a sequence of calls, such as Contains followed by Add, can still
 * interleave with other threads, because the lock is released between them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LaNet.ExtendedTypes
{
    /// <summary>
    /// A list safe for use from several threads: every call takes one lock, and enumeration walks
    /// a snapshot, so the list may change while it is being enumerated.
    /// </summary>
    [Serializable]
    public class BlockingList<T> : IList<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly object sync = new object();

        public T this[int index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the inner list,
            // and the lock is released as the exception leaves.
            get { lock (sync) return items[index]; }
            set { lock (sync) items[index] = value; }
        }

        public int Count
        {
            get { lock (sync) return items.Count; }
        }

        public bool IsReadOnly => false;

        public void Add(T item)
        {
            lock (sync) items.Add(item);
        }

        public void Clear()
        {
            lock (sync) items.Clear();
        }

        public bool Contains(T item)
        {
            lock (sync) return items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (sync) items.CopyTo(array, arrayIndex);
        }

        public int IndexOf(T item)
        {
            lock (sync) return items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            lock (sync) items.Insert(index, item);
        }

        public bool Remove(T item)
        {
            lock (sync) return items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            lock (sync) items.RemoveAt(index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] snapshot;
            // The copy is taken under the lock, so a later Add or Remove cannot disturb the loop:
            // enumerating [1,2,3] while another thread adds 4 still yields 1, 2 and 3, with no
            // modification exception.
            lock (sync) snapshot = items.ToArray();
            return ((IEnumerable<T>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic path goes through the same snapshot.
            return GetEnumerator();
        }
    }
}
