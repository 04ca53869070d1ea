/*
 * Extension methods that wrap, invert, copy or probe an IDictionary. The wrapping, inverting and
 * copying methods assert a non-null source first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ScrumTable.Common.Collections
{
    public static class DictionaryUtil
    {
        public static IDictionary<TKey, TValue> ToReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> toWrap)
        {
            PreCondition.AssertNotNull(toWrap, "toWrap");
            return new ReadOnlyDictionary<TKey, TValue>(toWrap);
        }

        /// <summary>
        /// Add throws on a value seen twice, because it becomes a duplicate key; e.g. {a:1, b:1}
        /// fails when b is reached.
        /// </summary>
        public static IDictionary<TValue, TKey> ReversePairs<TKey, TValue>(this IDictionary<TKey, TValue> toReverse)
        {
            PreCondition.AssertNotNull(toReverse, "toReverse");

            IDictionary<TValue, TKey> values = new Dictionary<TValue, TKey>(toReverse.Count);
            toReverse.ForEach(p => { values.Add(p.Value, p.Key); });
            return values;
        }

        /// <summary>
        /// Returns default(TValue), null or zero, when the key is missing, so a stored default
        /// value and an absent key look the same to the caller.
        /// </summary>
        public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> toGetValue, TKey key)
        {
            TValue resultValue;
            if (toGetValue.TryGetValue(key, out resultValue))
            {
                return resultValue;
            }
            return default(TValue);
        }

        /// <summary>
        /// Produces the copy through Convert with an identity mapping of each pair.
        /// </summary>
        public static IDictionary<TKey, TValue> CopyToDictionary<TKey, TValue>(this IDictionary<TKey, TValue> thisPtr)
        {
            PreCondition.AssertNotNull(thisPtr, "thisPtr");
            return thisPtr.Convert(ptr => ptr);
        }
    }
}
