/*
 * Wraps an enumerable as a read-only ICollection whose Count is whatever the caller passes, not
 * counted from the items. Contains, CopyTo and enumeration each walk the wrapped sequence anew,
 * while Add, Clear and Remove throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ScrumTable.Common.Collections
{
    /// <summary>
    /// A read-only view of an enumerable whose count is known beforehand.
    /// </summary>
    public class ReadOnlyCollection<T> : ICollection<T>
    {
        private readonly IEnumerable<T> _items;

        public ReadOnlyCollection(IEnumerable<T> items, int count)
        {
            PreCondition.AssertNotNull(items, "items");
            _items = items;
            // Count is kept as given and not compared with the items, so it stays as passed even
            // if the sequence yields more or fewer.
            Count = count;
        }

        public int Count { get; private set; }

        public bool IsReadOnly { get { return true; } }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Fills slots in sequence order from arrayIndex, e.g. three items with arrayIndex 2
            // fill slots 2, 3 and 4; the array's own bounds check raises if it is too short.
            foreach (T item in _items) { array[arrayIndex++] = item; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item) { throw new NotSupportedException(); }

        public void Clear() { throw new NotSupportedException(); }

        public bool Remove(T item) { throw new NotSupportedException(); }
    }
}
