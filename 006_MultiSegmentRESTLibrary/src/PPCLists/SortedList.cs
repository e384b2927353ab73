using System.Collections;
using System.Collections.Generic;

namespace PPCLists
{
    /// <summary>
    /// A list of key/value pairs kept in ascending key order (strings compared ordinally).
    /// Add returns the list itself, so calls can be chained.
    /// </summary>
    public class SortedList : IEnumerable<KeyValuePair<object, object>>
    {
        private readonly List<KeyValuePair<object, object>> m_Items = new List<KeyValuePair<object, object>>();

        public int Count { get { return m_Items.Count; } }

        public SortedList Add(object key, object value)
        {
            int lo = 0, hi = m_Items.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (KeyComparer.Instance.Compare(m_Items[mid].Key, key) <= 0) lo = mid + 1; else hi = mid;
            }
            m_Items.Insert(lo, new KeyValuePair<object, object>(key, value));
            return this;
        }

        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() { return m_Items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Key order shared by SortedList and AvlTree: ordinal for strings, the default order otherwise.</summary>
    internal class KeyComparer : IComparer<object>
    {
        public static readonly KeyComparer Instance = new KeyComparer();

        public int Compare(object x, object y)
        {
            if (x is string && y is string) return string.CompareOrdinal((string)x, (string)y);
            return Comparer.Default.Compare(x, y);
        }
    }
}
