using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ScrumTable.Common.Collections
{
	/// <summary>
	/// A range of values that can be iterated
	/// </summary>
	/// <typeparam name="T">What kind of type the range holds</typeparam>
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "'Range' suites this class")]
	[SuppressMessage("Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers", Justification = "Can't come up with a good alternative")]
	public class ValueRange<T> : IEnumerable<T>, IEquatable<ValueRange<T>>
	{
		#region Constants
		/// <summary>
		/// The separator used to combine the different items together
		/// </summary>
		private const string ValueSeparator = " # ";
		#endregion

		#region Fields
		/// <summary>
		/// The constructed collection of values
		/// </summary>
		private readonly List<T> _values;

		/// <summary>
		/// The joined values, which looks something like: 
		/// "January # February # March(selected) # April" (separator is not exactly like this)
		/// </summary>
		private readonly string _joinedValues;

		/// <summary>
		/// The index of the selected value
		/// </summary>
		private readonly int _selectedIndex;

		/// <summary>
		/// The selected value
		/// </summary>
		private readonly T _selectedValue;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a <see cref="ValueRange{T}"/> from a collection of values and the selected
		/// value.
		/// </summary>
		/// <param name="values">The values to cycle through.</param>
		/// <param name="selectedValue">The selected value in the value range.</param>
		public ValueRange(IEnumerable<T> values, T selectedValue)
		{
			// The input is copied, so later changes to the caller's sequence never reach this
			// range. Nothing modifies _values afterwards, which keeps _joinedValues and
			// _selectedIndex in step with it.
			_values = new List<T>(values);
			_joinedValues = EnumerableUtil.ToString(_values, selectedValue, ValueSeparator);
			_selectedValue = selectedValue;
			// -1 marks a selected value that is not in the list. It stays -1 for an empty range.
			_selectedIndex = -1;
			for (int i = 0; i < _values.Count; i++)
			{
                // object.Equals copes with null on either side. With duplicates the first match
                // wins: values a, b, a with a selected give index 0.
                if (object.Equals(_values[i], selectedValue))
				{
					_selectedIndex = i;
					break;
				}
			}
		}

		/// <summary>
		/// Creates a <see cref="ValueRange{T}"/> without any values in it.
		/// </summary>
		public ValueRange()
			: this(new T[0], default(T))
		{
			// Do nothing extra
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets a value from the value range.
		/// </summary>
		/// <param name="index">The zero-based index of the item to get.</param>
		/// <returns>The item at index <paramref name="index"/>.</returns>
		/// <exception cref="ArgumentOutOfRangeException">If <paramref name="index"/> is less than zero or greater than indexer.Count - 1.</exception>
		public T this[int index]
		{
			get
			{
				PreCondition.AssertInRange(-1, _values.Count, index, "index");
				return _values[index];
			}
		}

		/// <summary>
		/// Gets the number of elements contained in the collection.
		/// </summary>
		/// <returns>
		/// The number of elements contained in the collection.
		/// </returns>
		public int Count
		{
			get { return _values.Count; }
		}

		/// <summary>
		/// Gets whether the range is empty or not.
		/// </summary>
		public bool IsEmpty
		{
			get { return Count == 0; }
		}

		/// <summary>
		/// Whether the selected value is within the range (always false for an <see cref="IsEmpty"/> range)
		/// </summary>
		public bool SelectedValueWithinRange
		{
			// This relies on the -1 sentinel set by the constructor.
			get { return (SelectedIndex != -1); }
		}

		/// <summary>
		/// The value that was selected.
		/// </summary>
		public T SelectedValue
		{
			get { return _selectedValue; }
		}

		/// <summary>
		/// The selected index of the selected value.
		/// </summary>
		public int SelectedIndex
		{
			get { return _selectedIndex; }
		}

		/// <summary>
		/// The whole range as a separated string, where the selected
		/// value is paranthesed out.
		/// </summary>
		public string SingleValue
		{
			get { return _joinedValues; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Parses a value range out of the provided value.
		/// </summary>
		/// <param name="toParse">The value to parse out.</param>
		public static ValueRange<string> Parse(string toParse)
		{
			// Null and empty text are rejected before splitting.
			PreCondition.AssertNotNullOrEmpty(toParse, "toParse");

			// Empty entries are kept, so positions match the text. For example, "a # (b) # c"
			// splits into "a", "(b)" and "c".
			string[] split = toParse.Split(new string[] { ValueSeparator }, StringSplitOptions.None);
			string value = null;
			foreach (string item in split)
			{
				// The first item wrapped in parentheses becomes the selection, parentheses
				// included. The constructor then finds it among the split items, so "(b)" above
				// gets SelectedIndex 1. If no item is wrapped, value stays null and SelectedIndex
				// is -1.
				if (item != null && item.StartsWith("(") && item.EndsWith(")"))
				{
					value = item;
					break;
				}
			}
			return new ValueRange<string>(split, value);
		}

		#region Equality
		/// <summary>
		/// Equalses the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>True if pairs are the same, false otherwise</returns>
		public static bool operator ==(ValueRange<T> left, ValueRange<T> right)
		{
			if (ReferenceEquals(left, right))
			{
				return true;
			}
			if ((object)left == null || (object)right == null)
			{
				return false;
			}
			return left.Equals(right);
		}

		/// <summary>
		/// Notequals the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>True if pairs are not the same, false otherwise</returns>
		public static bool operator !=(ValueRange<T> left, ValueRange<T> right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Pair{TLeft, TRight}"/> is equal to this instance.
		/// </summary>
		/// <param name="toCompare">The <see cref="Pair{TLeft, TRight}"/> to compare with</param>
		/// <returns>True if the pairs are equal; false otherwise</returns>
		public override bool Equals(object toCompare)
		{
			return Equals(toCompare as ValueRange<T>);
		}

        /// <summary>
        /// Determines whether the specified <see cref="ValueRange{T}"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="ValueRange{T}"/> to compare with</param>
        /// <returns>True if the <see cref="ValueRange{T}"/>s are equal; false otherwise</returns>
        public bool Equals(ValueRange<T> obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Equality compares only the values, in order, each through object.Equals. The
            // selected value and index take no part.
            if (obj._values.Count != _values.Count)
            {
                return false;
            }
            for (int i = 0; i < _values.Count; i++)
            {
                if (!object.Equals(obj._values[i], _values[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int hash = 17;
            foreach (T value in _values)
            {
                hash = unchecked(hash * 31 + (value == null ? 0 : value.GetHashCode()));
            }
            return hash;
        }
        #endregion

		/// <summary>
		/// Tries to get a value from the value range.
		/// </summary>
		/// <param name="index">The zero-based index of the item to get.</param>
		/// <returns>The item at index <paramref name="index"/> if available, the default value for <typeparamref name="T"/> otherwise.</returns>
		public T TryGetValue(int index)
		{
			// Unlike the indexer, an index outside 0..Count-1 returns default(T) instead of
			// throwing. With 3 values, index 3 and index -1 both return default(T).
			if (index > -1 && index < _values.Count)
			{
				return _values[index];
			}
			return default(T);
		}
		#endregion
	    
        #region Overrides
        /// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			// object.ToString gives the full type name, such as
			// ScrumTable.Common.Collections.ValueRange`1[System.String], followed by the joined
			// values in brackets.
			return string.Format("{0} [{1}]", base.ToString(), _joinedValues);
		}
		#endregion

		#region IEnumerable Methods
		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
		/// </returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			// The non-generic enumerator forwards to the generic one, so both walk the same
			// sequence.
			return GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<T> GetEnumerator()
		{
			// This returns the list's own enumerator. Because _values never changes after
			// construction, enumeration cannot fail through modification.
			return _values.GetEnumerator();
		}
		#endregion
    }
}
