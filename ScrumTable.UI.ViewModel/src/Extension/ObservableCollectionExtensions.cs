using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ScrumTable.UI.ViewModel.Extension
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Makes the collection hold the items of the other one: items it lacks are added, items
        /// the other lacks are removed, the items both hold stay as they are.
        /// </summary>
        public static void UnionToLeft<T>(this ObservableCollection<T> thisPtr, IEnumerable<T> other)
        {
            IList<T> others = other.ToList();
            foreach (T item in thisPtr.Where(item => !others.Contains(item)).ToList())
            {
                thisPtr.Remove(item);
            }
            foreach (T item in others.Where(item => !thisPtr.Contains(item)))
            {
                thisPtr.Add(item);
            }
        }

        /// <summary>
        /// Orders the collection in place by the key (items without one last), then by the
        /// second key.
        /// </summary>
        public static void Sort<T, TKey>(this ObservableCollection<T> thisPtr, Func<T, TKey?> key) where TKey : struct
        {
            Sort(thisPtr, key, false, item => 0);
        }

        public static void Sort<T, TKey, TThenKey>(this ObservableCollection<T> thisPtr, Func<T, TKey?> key, bool isDescending, Func<T, TThenKey> thenKey) where TKey : struct
        {
            IOrderedEnumerable<T> ordered = thisPtr.OrderBy(item => key(item).HasValue ? 0 : 1);
            ordered = isDescending ? ordered.ThenByDescending(item => key(item)) : ordered.ThenBy(item => key(item));
            IList<T> sorted = ordered.ThenBy(thenKey).ToList();
            for (int i = 0; i < sorted.Count; ++i)
            {
                int current = thisPtr.IndexOf(sorted[i]);
                if (current != i)
                {
                    thisPtr.Move(current, i);
                }
            }
        }
    }
}
