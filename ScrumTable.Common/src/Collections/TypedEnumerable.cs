/*
 * Presents an untyped IEnumerable as IEnumerable<T> by casting each item as it is yielded.
 */
using System.Collections;
using System.Collections.Generic;

namespace ScrumTable.Common.Collections
{
    public class TypedEnumerable<T> : IEnumerable<T>
    {
        private readonly IEnumerable _untypedEnum;

        public TypedEnumerable(IEnumerable untypedEnum)
        {
            PreCondition.AssertNotNull(untypedEnum, "untypedEnum");
            _untypedEnum = untypedEnum;
        }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // The iterator is lazy: the source is walked again on each enumeration, and an item of
            // the wrong type throws InvalidCastException only when it is reached.
            foreach (object collectionItem in _untypedEnum)
            {
                yield return (T)collectionItem;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
