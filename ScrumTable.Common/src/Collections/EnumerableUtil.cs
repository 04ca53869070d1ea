/*
 * Extension methods over sequences: positional access, typed wrapping of non-generic sequences,
 * side-effect loops, filtered conversion into lists and dictionaries, joining into strings, index
 * lookup and a sorted set difference. Most methods assert that their arguments are not null before
 * touching them. The Convert overloads that build lists all end in the non-generic ConvertIf with
 * a predicate that accepts everything, while the dictionary overloads go through the dictionary
 * ConvertIf. The ForEach methods hand back the input, or a typed view of it, so calls can be
 * chained, and DistinctElements builds on ToSortedList.
 */
using System;
using System.Text;
using System.Data.Common;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Data;

namespace ScrumTable.Common.Collections
{
    public static class EnumerableUtil
    {
        #region Second, Third & Fourth

        /// <summary>
        /// ElementAt(1) throws ArgumentOutOfRangeException when the sequence has fewer than two
        /// elements; the OrDefault variants return default(T) instead, and Third and Fourth behave
        /// the same way at positions 2 and 3.
        /// </summary>
        public static T Second<T>(this IEnumerable<T> input)
        {
            PreCondition.AssertNotNull(input, "input");

            return input.ElementAt(1);
        }

        public static T SecondOrDefault<T>(this IEnumerable<T> input)
        {
            PreCondition.AssertNotNull(input, "input");

            return input.ElementAtOrDefault(1);
        }

        public static T Third<T>(this IEnumerable<T> input)
        {
            PreCondition.AssertNotNull(input, "input");

            return input.ElementAt(2);
        }

        public static T ThirdOrDefault<T>(this IEnumerable<T> input)
        {
            PreCondition.AssertNotNull(input, "input");

            return input.ElementAtOrDefault(2);
        }

        public static T Fourth<T>(this IEnumerable<T> input)
        {
            PreCondition.AssertNotNull(input, "input");

            return input.ElementAt(3);
        }

        public static T FourthOrDefault<T>(this IEnumerable<T> input)
        {
            PreCondition.AssertNotNull(input, "input");

            return input.ElementAtOrDefault(3);
        }

        #endregion

        #region ToEnumerable

        /// <summary>
        /// Converts a IEnumerable to a typed IEnumerable.
        /// </summary>
        /// <typeparam name="T">The output type of the collection.</typeparam>
        /// <param name="input">The collection wich should be converted.</param>
        /// <returns>A collection with the specified type corresponding to the output type.</returns>
        public static IEnumerable<T> ToEnumerable<T>(this IEnumerable input)
        {
            PreCondition.AssertNotNull(input, "input");

            return new TypedEnumerable<T>(input);
        }

        /// <summary>
        /// Converts a IEnumerable to a typed IEnumerable.
        /// </summary>
        /// <param name="input">The collection wich should be converted.</param>
        /// <returns>A collection with the specified type corresponding to the output type.</returns>
        public static IEnumerable<Object> ToEnumerable(this IEnumerable input)
        {
            PreCondition.AssertNotNull(input, "input");

            return new TypedEnumerable<Object>(input);
        }

        #endregion

        #region ForEach [with and without index]

        [DebuggerHidden]
        [DebuggerNonUserCode]
        public static IEnumerable<T> ForEach<T>(this IEnumerable input, Action<T> doForEach)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(doForEach, "doForEach");

            // Each element is cast to T as it is enumerated, so an element of another type throws
            // InvalidCastException partway through, after the earlier elements were already
            // processed.
            foreach (T element in input)
            {
                doForEach(element);
            }
            return input.ToEnumerable<T>();
        }

        [DebuggerHidden]
        [DebuggerNonUserCode]
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> input, Action<T> doForEach)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(doForEach, "doForEach");

            foreach (T element in input)
            {
                doForEach(element);
            }
            // Returns the same instance so calls can be chained, as in list.ForEach(a).ForEach(b);
            // a lazy input is enumerated again by each chained call.
            return input;
        }

        [DebuggerHidden]
        [DebuggerNonUserCode]
        public static IEnumerable<T> ForEachIndex<T>(this IEnumerable<T> input, Action<Int32> doForEach)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(doForEach, "doForEach");

            // Only the count is used: the action receives indices 0 to count-1 and never the
            // elements, so three elements give calls with 0, 1 and 2.
            Int32 count = input.Count();
            for (Int32 i = 0; i < count; ++i)
            {
                doForEach(i);
            }
            return input;
        }

        [DebuggerHidden]
        [DebuggerNonUserCode]
        public static IEnumerable<T> ForEachIndex<T>(this IEnumerable<T> input, Action<Int32, T> doForEach)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(doForEach, "doForEach");

            // The index starts at 0 and rises by one per element, so the action receives (0,
            // first), (1, second) and so on.
            Int32 index = 0;
            foreach (T element in input)
            {
                doForEach(index, element);
                ++index;
            }
            return input;
        }

        [DebuggerHidden]
        [DebuggerNonUserCode]
        public static IEnumerable<T> ForEachIndexReverse<T>(this IEnumerable<T> input, Action<Int32> doForEach)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(doForEach, "doForEach");

            // Counts down from Count()-1 to 0, so three elements give calls with 2, 1 and 0, and
            // an empty input gives no calls.
            for (Int32 i = input.Count() - 1; i > -1; --i)
            {
                doForEach(i);
            }
            return input;
        }

        [DebuggerHidden]
        [DebuggerNonUserCode]
        public static IEnumerable<T> ForEachReverse<T>(this IEnumerable<T> input, Action<T> doForEach)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(doForEach, "doForEach");

            // An IList<T> is indexed in place; any other sequence is first copied with ToList so
            // that it can be walked from the end.
            IList<T> list = (input is IList<T>) ? ((IList<T>)input) : input.ToList();
            for (Int32 i = list.Count - 1; i > -1; --i)
            {
                doForEach(list[i]);
            }
            return input;
        }

        [DebuggerHidden]
        [DebuggerNonUserCode]
        public static IEnumerable<T> ForEachIndexReverse<T>(this IEnumerable<T> input, Action<T> doForEach)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(doForEach, "doForEach");

            IList<T> list = (typeof(IList<T>).IsAssignableFrom(typeof(IEnumerable<T>))) ? ((IList<T>)input) : input.ToList();
            // Elements are passed to the action from last to first.
            for (Int32 i = list.Count - 1; i > -1; --i)
            {
                doForEach(list[i]);
            }
            return input;
        }

        #endregion

        #region Convert & ConvertIf

        /// <summary>
        /// Each element is converted with ObjectUtil.ChangeType, giving one output item per input
        /// element.
        /// </summary>
        public static ICollection<TOut> Convert<TOut>(this IEnumerable input)
        {
            return input.Convert<TOut>(data =>
            {
                return ObjectUtil.ChangeType<TOut>(data);
            });
        }

        public static IList<T> Convert<T>(this IEnumerable input, Func<Object, T> convertForEach)
        {
            // The predicate accepts every element, so the output holds one converted item per
            // input element, in input order.
            return input.ConvertIf(data => 
            { 
                return true; 
            }, convertForEach);
        }

        public static IList<TOut> Convert<TOut, TIn>(this IEnumerable<TIn> input, Func<TIn, TOut> convertForEach)
        {
            return input.ConvertIf(data => 
            { 
                return true; 
            }, convertForEach);
        }

        public static IList<TOut> Convert<TOut, TIn>(this IEnumerable input, Func<TIn, TOut> convertForEach)
        {
            return input.ConvertIf(data =>
            {
                return true;
            }, convertForEach);
        }

        public static IList<TOut> ConvertIf<TOut, TIn>(this IEnumerable<TIn> input, Predicate<TIn> toCompare, Func<TIn, TOut> convertForEach)
        {
            // The cast to the non-generic IEnumerable makes overload resolution pick the ConvertIf
            // below; without it the call binds to this same method and recurses without end.
            return ((IEnumerable)input).ConvertIf<TOut, TIn>(toCompare, convertForEach);
        }

        public static IList<TOut> ConvertIf<TOut, TIn>(this IEnumerable input, Predicate<TIn> toCompare, Func<TIn, TOut> convertForEach)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(toCompare, "toCompare");
            PreCondition.AssertNotNull(convertForEach, "convertForEach");

            // When input is an ICollection the list is sized to its Count up front, which avoids
            // regrowth; filtered-out elements leave that capacity unused.
            List<TOut> output = (input is ICollection) ? new List<TOut>(((ICollection)input).Count) : new List<TOut>();

            // Each element is cast to TIn, so an element of another type throws
            // InvalidCastException.
            foreach (TIn data in input)
            {
                // convertForEach runs only for elements the predicate accepts, and the input order
                // is kept.
                if (toCompare(data)) output.Add(convertForEach(data));
            }

            return output;
        }

        public static IDictionary<TKey, TValue> ConvertIf<TKey, TValue, TIn>(this IEnumerable<TIn> input, Predicate<TIn> toCompare, Func<TIn, KeyValuePair<TKey, TValue>> convertForEach)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(toCompare, "toCompare");
            PreCondition.AssertNotNull(convertForEach, "convertForEach");

            // The dictionary is presized from ICollection<TIn>.Count when input provides it.
            IDictionary<TKey, TValue> output = (input is ICollection<TIn>) ? new Dictionary<TKey, TValue>(((ICollection<TIn>)input).Count) : new Dictionary<TKey, TValue>();

            foreach (TIn data in input)
            {
                // Dictionary.Add throws ArgumentException when two accepted elements yield the
                // same key, so the converted keys must be unique.
                if (toCompare(data)) output.Add(convertForEach(data));
            }

            return output;
        }

        public static IDictionary<TKey, TValue> Convert<TKey, TValue, TIn>(this IEnumerable<TIn> input, Func<TIn, KeyValuePair<TKey, TValue>> convertForEach)
        {
            return ConvertIf<TKey, TValue, TIn>(input, data =>
            {
                return true;
            }, convertForEach);
        }

        public static IDictionary<TKey, TValue> Convert<TKey, TValue>(this IEnumerable input, Func<Object, KeyValuePair<TKey, TValue>> convertForEach)
        {
            // The sequence is viewed as Object elements so the generic dictionary Convert can be
            // reused.
            return input.ToEnumerable().Convert<TKey, TValue, Object>(convertForEach);
        }

        public static ICollection<TOut> ConvertWithIndex<TOut, TIn>(this IEnumerable<TIn> input, Func<TIn, Int32, TOut> convertForEach)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(convertForEach, "convertForEach");

            List<TOut> output = new List<TOut>();
            Int32 index = 0;
            // The index is 0-based and counts every element: "a", "b" gives convertForEach("a",
            // 0), then ("b", 1).
            foreach (TIn data in input)
            {
                output.Add(convertForEach(data, index));
                ++index;
            }
            return output;
        }

        #endregion

        #region ToString

        public static String ToString<T>(this IEnumerable<T> input, String separator)
        {
            PreCondition.AssertNotNull(input, "input");

            var builder = new StringBuilder();
            input.ForEach(element =>
            {
                // The separator is added only once the builder already holds text, so {1,2,3} with
                // ", " gives "1, 2, 3"; a leading element whose text is empty adds no separator.
                if (builder.Length != 0) builder.Append(separator);
                builder.Append(element.ToString());
            });
            return builder.ToString();
        }

        public static String ToString<T>(this IEnumerable<T> input, T toHighlight, String separator)
        {
            PreCondition.AssertNotNull(input, "input");

            var builder = new StringBuilder();
            input.ForEach(element =>
            {
                if (builder.Length != 0) builder.Append(separator);
                // Every element equal to toHighlight by Object.Equals is wrapped in parentheses,
                // so {1,2,3} with 2 and ", " gives "1, (2), 3".
                if (Object.Equals(toHighlight, element)) builder.Append("(");
                builder.Append(element.ToString());
                if (Object.Equals(toHighlight, element)) builder.Append(")");
            });
            return builder.ToString();
        }

        #endregion

        public static TOut[] ToArray<T, TOut>(this IEnumerable<T> input, Func<T, TOut> converter)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(converter, "converter");

            // An intermediate list is built through Convert and then copied into an array of the
            // same length.
            return input.Convert(converter).ToArray();
        }

        public static bool Contains<T>(this IEnumerable<T> input, Predicate<T> toEvaluateElement)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(toEvaluateElement, "toEvaluateElement");

            // Where is lazy and IsEmpty pulls only one element, so evaluation stops at the first
            // match.
            return !input.Where(element => toEvaluateElement(element)).IsEmpty();
        }

        public static bool IsEmpty<T>(this IEnumerable<T> input)
        {
            PreCondition.AssertNotNull(input, "input");

            // The cast selects the non-generic overload below instead of recursing into this one.
            return ((IEnumerable)input).IsEmpty();
        }

        public static bool IsEmpty(this IEnumerable input)
        {
            PreCondition.AssertNotNull(input, "input");

            // A fresh enumerator that cannot move to a first element means the sequence is empty;
            // at most one element is pulled.
            return !input.GetEnumerator().MoveNext();
        }

        public static Int32 GetIndex(this IEnumerable input, Object toCompare)
        {
            PreCondition.AssertNotNull(input, "input");

            // The index is advanced before the comparison, so it starts at -1 and the first
            // element reports 0; -1 means nothing matched.
            Int32 index = -1;
            foreach (Object data in input)
            {
                ++index;
                // Reference equality covers null matching null and identical objects; otherwise
                // data.Equals decides, which matters for boxed values such as two separately boxed
                // 5s.
                if ((data == toCompare) || ((data != null) && data.Equals(toCompare))) return index;
            }
            return -1;
        }

        public static Int32 GetIndex<T>(this IEnumerable<T> input, Predicate<T> comperator)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(comperator, "comperator");

            Int32 index = -1;
            foreach (T data in input)
            {
                ++index;
                // Returns the position of the first accepted element, so {4,7,9} with x > 5 gives
                // 1.
                if (comperator(data)) return index;
            }
            return -1;
        }

        public static IDictionary<T, T> ToSortedList<T>(this IEnumerable<T> input)
        {
            // Keys are ordered by the default comparer of T, so T must be comparable; an input
            // that is not a collection is enumerated an extra time by Count() just to set the
            // capacity.
            IDictionary<T, T> list = (input is ICollection<T>) ? new SortedList<T, T>(((ICollection<T>)input).Count) : new SortedList<T, T>(input.Count());
            foreach (T element in input)
            {
                // The indexer overwrites instead of adding, so duplicates collapse into one entry
                // rather than throwing.
                list[element] = element;
            }
            return list;
        }

        public static IEnumerable<T> DistinctElements<T>(this IEnumerable<T> input, IEnumerable<T> toCompare)
        {
            PreCondition.AssertNotNull(input, "input");
            PreCondition.AssertNotNull(toCompare, "toCompare");

            // Collects the symmetric difference of the two inputs as sorted distinct keys.
            IDictionary<T, T> output = new SortedList<T, T>();

            IDictionary<T, T> list1 = input.ToSortedList();
            IDictionary<T, T> list2 = toCompare.ToSortedList();

            foreach (KeyValuePair<T, T> element in list1)
            {
                T key = element.Key;
                // The first pass keeps the keys of input that toCompare lacks.
                if (!list2.ContainsKey(key))
                {
                    output[key] = key;
                }
            }

            // Equal sizes with nothing missing means the sets are equal, so the second pass can be
            // skipped; {1,2,3} against {2,3,4} yields {1} from the first pass, then adds 4.
            if (list1.Count != list2.Count || output.Count != 0)
            {
                foreach (KeyValuePair<T, T> element in list2)
                {
                    T key = element.Key;
                    if (!list1.ContainsKey(key))
                    {
                        output[key] = key;
                    }
                }
            }

            return output.Keys;
        }

        public static bool HasDistinctElements<T>(this IEnumerable<T> input, IEnumerable<T> toCompare)
        {
            // True when either side holds an element the other lacks; order and duplicates do not
            // count, so {1,1,2} against {2,1} gives false.
            return input.DistinctElements(toCompare).Count() != 0;
        }
    }
}
