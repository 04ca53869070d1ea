using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ScrumTable.Common.Collections
{
    /// <summary>
    /// A path of ids from the bottom (the root, e.g. a project) to the top (the element itself),
    /// compared by its values.
    /// </summary>
    public class ValueChain<T> : IEnumerable<T>, IEquatable<ValueChain<T>>
    {
        public static readonly ValueChain<T> Empty = new ValueChain<T>();

        private readonly T[] _chain;

        public ValueChain(params T[] chain) : this((IEnumerable<T>)chain)
        {
        }

        public ValueChain(IEnumerable<T> chain)
        {
            _chain = (chain ?? Enumerable.Empty<T>()).ToArray();
        }

        public ValueChain(ValueChain<T> parentChain, T top)
            : this((parentChain ?? Empty).Concat(new[] { top }))
        {
        }

        public int Count { get { return _chain.Length; } }

        /// <summary>
        /// The ids from the bottom to the top.
        /// </summary>
        public IList<T> Chain { get { return _chain; } }

        public T this[int index] { get { return _chain[index]; } }

        /// <summary>
        /// The first id: the root of the chain.
        /// </summary>
        public T Bottom { get { return (Count == 0) ? default(T) : _chain[0]; } }

        /// <summary>
        /// The last id: the element the chain leads to.
        /// </summary>
        public T Top { get { return (Count == 0) ? default(T) : _chain[Count - 1]; } }

        /// <summary>
        /// The chain without its top.
        /// </summary>
        public ValueChain<T> ParentChain
        {
            get { return new ValueChain<T>(_chain.Take(Math.Max(0, Count - 1))); }
        }

        public ValueChain<T> SubChain(int start)
        {
            return new ValueChain<T>(_chain.Skip(start));
        }

        public ValueChain<T> SubChain(int start, int count)
        {
            return new ValueChain<T>(_chain.Skip(start).Take(count));
        }

        public static bool IsNullOrEmpty(ValueChain<T> chain)
        {
            return chain == null || chain.Count == 0;
        }

        public static bool operator ==(ValueChain<T> left, ValueChain<T> right)
        {
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(ValueChain<T> left, ValueChain<T> right)
        {
            return !(left == right);
        }

        public virtual bool Equals(ValueChain<T> other)
        {
            return !ReferenceEquals(other, null) && other.GetType() == GetType() && _chain.SequenceEqual(other._chain);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ValueChain<T>);
        }

        public override int GetHashCode()
        {
            return _chain.Aggregate(17, (hash, value) => hash * 31 + (ReferenceEquals(value, null) ? 0 : value.GetHashCode()));
        }

        public override string ToString()
        {
            return string.Join("/", _chain.Select(value => Convert.ToString(value)).ToArray());
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_chain).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Several chains held as one value, e.g. the teams a member belongs to. As a chain it is the
    /// first of them.
    /// </summary>
    public class MultiValueChain<T> : ValueChain<T>
    {
        public MultiValueChain(IEnumerable<ValueChain<T>> chains)
            : this(chains.ToList())
        {
        }

        private MultiValueChain(IList<ValueChain<T>> chains)
            : base(chains.FirstOrDefault())
        {
            MultiChain = chains;
        }

        public IList<ValueChain<T>> MultiChain { get; private set; }

        public override bool Equals(ValueChain<T> other)
        {
            MultiValueChain<T> multi = other as MultiValueChain<T>;
            return multi != null && MultiChain.SequenceEqual(multi.MultiChain);
        }

        public override int GetHashCode()
        {
            return MultiChain.Aggregate(19, (hash, chain) => hash * 31 + chain.GetHashCode());
        }

        public override string ToString()
        {
            return string.Join(";", MultiChain.Select(chain => chain.ToString()).ToArray());
        }
    }
}
