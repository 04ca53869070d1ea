using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common.Text;

namespace ScrumTable.Common.Collections
{
    /// <summary>
    /// Contains helper methods for collections.
    /// </summary>
    public static class CollectionUtil
    {
        /// <summary>
        /// Adds all given values to the target collection.
        /// </summary>
        public static void Add<T>(ICollection<T> target, IEnumerable<T> values)
        {
            Add(target, values, value => value);
        }

        /// <summary>
        /// Adds the converted values to the target collection.
        /// </summary>
        public static void Add<TIn, TOut>(ICollection<TOut> target, IEnumerable<TIn> values, Func<TIn, TOut> convert)
        {
            PreCondition.AssertNotNull(target, "target");
            PreCondition.AssertNotNull(values, "values");
            PreCondition.AssertNotNull(convert, "convert");

            foreach (TIn value in values)
            {
                target.Add(convert(value));
            }
        }

        /// <summary>
        /// Joins the texts of the given values, each pair separated by the separator's text.
        /// </summary>
        public static string Join<T>(this IEnumerable<T> values, Func<T, string> toText, Func<string> separator)
        {
            PreCondition.AssertNotNull(values, "values");
            PreCondition.AssertNotNull(toText, "toText");
            PreCondition.AssertNotNull(separator, "separator");

            return StringUtil.Join(values.Select(toText), separator());
        }
    }
}
