/*
 * Dictionary that keeps insertion order by holding each entry in a mutable bucket shared by a hash
 * map, used for lookup, and a list, used for order. The indexer setter is the only place that adds
 * entries, and both Add overloads route through it. Updating an existing key changes its bucket in
 * place, so the entry keeps its position. Remove takes the bucket out of both structures. Keys,
 * Values, enumeration and CopyTo all read the list, so they follow insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ScrumTable.Common.Collections
{
    public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Maps each key to the same bucket object that _orderedList holds, and both must always
        /// contain the same set of buckets.
        /// </summary>
        private readonly IDictionary<TKey, DictionaryBucket> _inner = new Dictionary<TKey, DictionaryBucket>();
        /// <summary>
        /// Holds the buckets in insertion order; Remove searches this list linearly.
        /// </summary>
        private readonly IList<DictionaryBucket> _orderedList = new List<DictionaryBucket>();

        public ICollection<TKey> Keys
        {
            get { return new ReadOnlyCollection<TKey>(_orderedList.Select(bucket => bucket.Key), _orderedList.Count); }
        }

        public ICollection<TValue> Values
        {
            get { return new ReadOnlyCollection<TValue>(_orderedList.Select(bucket => bucket.Value), _orderedList.Count); }
        }

        public TValue this[TKey key]
        {
            get
            {
                // A missing key throws KeyNotFoundException from the inner dictionary.
                return _inner[key].Value;
            }
            set
            {
                PreCondition.AssertNotNull(key, "key");
                // An existing key keeps its position; e.g. setting a, then b, then a again leaves
                // the order a, b with the new value for a.
                if (_inner.ContainsKey(key))
                {
                    _inner[key].Value = value;
                }
                else
                {                    
                    // A new key is appended to the end of the order list.
                    DictionaryBucket itemToAdd = new DictionaryBucket { Index = _orderedList.Count, Value = value, Key = key };
                    _inner[key] = itemToAdd;
                    _orderedList.Add(itemToAdd);
                }                
            }
        }

        #region IDictionary<TKey,TValue> Members

        public int Count
        {
            get { return _inner.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _orderedList.Select(bucket => new KeyValuePair<TKey, TValue>(bucket.Key, bucket.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool ContainsKey(TKey key)
        {
            return _inner.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Values are compared with object.Equals, so a key that is present with a different
            // value is not contained.
            return _inner.ContainsKey(item.Key) && Equals(_inner[item.Key].Value, item.Value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            EnumerableUtil.Convert(_orderedList, data => new KeyValuePair<TKey, TValue>(data.Key, data.Value)).CopyTo(array, arrayIndex);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            DictionaryBucket innerData;
            if (_inner.TryGetValue(key, out innerData))
            {
                value = innerData.Value;
                return true;
            }

            value = default(TValue);
            return false;
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            PreCondition.AssertNotNull(item, "item");

            ((IDictionary<TKey, TValue>)this).Add(item.Key, item.Value);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Clear()
        {
            _inner.Clear();
            _orderedList.Clear();
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            PreCondition.AssertNotNull(item, "item");

            // Removes only when both key and value match; Contains short-circuits, so a key
            // holding a different value is left in place.
            return Contains(item) && ((IDictionary<TKey, TValue>)this).Remove(item.Key);
        }

        void IDictionary<TKey, TValue>.Add(TKey key, TValue value)
        {
            PreCondition.AssertNotNull(key, "key");
            // Rejects a duplicate key, whereas the indexer setter it then calls would overwrite
            // it.
            PreCondition.AssertTrue(!_inner.ContainsKey(key), string.Format(Properties.Resources.ExcOrdDictDuplicateEntry, key));

            this[key] = value;
        }

        bool IDictionary<TKey, TValue>.Remove(TKey key)
        {
            if (_inner.ContainsKey(key))
            {
                DictionaryBucket bucketToRemove = _inner[key];
                // List.Remove finds the bucket by reference, because DictionaryBucket does not
                // override Equals.
                _orderedList.Remove(bucketToRemove);
                return _inner.Remove(key);
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Mutable entry shared by both structures, so a value set through _inner is also seen
        /// through _orderedList.
        /// </summary>
        private class DictionaryBucket
        {
            internal int Index { set; get; }
            internal TValue Value { set; get; }
            internal TKey Key { set; get; }
        }
    }
}
