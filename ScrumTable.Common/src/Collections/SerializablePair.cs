using System;
using System.Diagnostics.CodeAnalysis;

namespace ScrumTable.Common.Collections
{
	/// <summary>
	/// A <see cref="Pair{TLeft,TRight}"/> that can be serialized as long as <typeparamref name="TLeft"/> and <typeparamref name="TRight"/> are.
	/// </summary>
	/// <typeparam name="TLeft">The type of the left parameter</typeparam>
	/// <typeparam name="TRight">The type of the right parameter</typeparam>
	[Serializable]
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "left", Justification = "Used for clarity")]
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "right", Justification = "Used for clarity")]
	public class SerializablePair<TLeft, TRight> : Pair<TLeft, TRight>
	{
		#region Constructors
		/// <summary>
		/// Creates an empty <see cref="SerializablePair{TLeft,TRight}"/>
		/// </summary>
		public SerializablePair()
			: base(default(TLeft), default(TRight))
		{
			// Do nothing extra
		}

		/// <summary>
		/// Creates a SerializablePair with the specified left and right objects
		/// </summary>
		/// <param name="left">The left object</param>
		/// <param name="right">The right object</param>
		public SerializablePair(TLeft left, TRight right)
			: base(left, right)
		{
			// Do nothing extra
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the left object
		/// </summary>
		public override TLeft Left
		{
			// Unlike the base Pair, values can be replaced after construction, so an instance from
			// the parameterless constructor can be filled in later. Changing a value changes both
			// equality and hash, so do not change a pair while it is a key in a hashed collection.
			get { return base.LeftInternal; }
			set { base.LeftInternal = value; }
		}

		/// <summary>
		/// Gets or sets the right object
		/// </summary>
		public override TRight Right
		{
			get { return base.RightInternal; }
			set { base.RightInternal = value; }
		}
		#endregion

		#region Methods
		#region Equality
		/// <summary>
		/// Equalses the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>True if pairs are the same, false otherwise</returns>
		public static bool operator ==(SerializablePair<TLeft, TRight> left, SerializablePair<TLeft, TRight> right)
		{
			// The casts select the base Pair operator. Without them, the call would resolve to
			// this operator and recurse.
			return (Pair<TLeft, TRight>)left == (Pair<TLeft, TRight>)right;
		}

		/// <summary>
		/// Notequals the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>True if pairs are not the same, false otherwise</returns>
		public static bool operator !=(SerializablePair<TLeft, TRight> left, SerializablePair<TLeft, TRight> right)
		{
			// This resolves to the SerializablePair operator above, which forwards to the base
			// comparison.
			return !(left == right);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Pair{TLeft, TRight}"/> is equal to this instance.
		/// </summary>
		/// <param name="toCompare">The <see cref="Pair{TLeft, TRight}"/> to compare with</param>
		/// <returns>True if the pairs are equal; false otherwise</returns>
		public override bool Equals(object toCompare)
		{
			// Only another SerializablePair survives the as cast. Any other argument, including a
			// plain Pair with equal values, becomes null and compares unequal.
			return Equals(toCompare as SerializablePair<TLeft, TRight>);
		}
		#endregion

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// This is kept because Equals is overridden here. The hash stays the base sum of both
			// values.
			return base.GetHashCode();
		}
		#endregion
	}
}
