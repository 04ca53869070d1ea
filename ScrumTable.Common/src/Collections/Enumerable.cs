/*
 * Wraps any sequence as an IEnumerable<T> and keeps it in InnerData without buffering. Count and
 * enumeration both go back to the wrapped source on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ScrumTable.Common.Collections
{
    public class Enumerable<T> : IEnumerable<T>
    {
        /// <summary>
        /// LINQ Count runs on each read, and it walks the whole sequence unless the source is a
        /// collection.
        /// </summary>
        public int Count
        {
            get
            {
                return InnerData.Count();
            }
        }

        protected IEnumerable<T> InnerData { get; set; }

        public Enumerable(params T[] nested) : this((IEnumerable<T>)nested)
        {

        }

        public Enumerable(IEnumerable<T> nested)
        {
            PreCondition.AssertNotNull(nested, "nested");
            InnerData = nested;
        }

        /// <summary>
        /// Cast&lt;T&gt; is lazy, so an element of the wrong type throws only during enumeration,
        /// not here.
        /// </summary>
        public Enumerable(IEnumerable nested)
        {
            PreCondition.AssertNotNull(nested, "nested");
            InnerData = nested.Cast<T>();
        }

        /// <summary>
        /// Leaves InnerData null, so a subclass must set it before Count or GetEnumerator is used.
        /// </summary>
        protected Enumerable()
        {
        }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return InnerData.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
