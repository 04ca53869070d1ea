using System.Diagnostics.CodeAnalysis;

namespace ScrumTable.Common.Collections
{
	/// <summary>
	/// A Pair is a group of two objects. 
	/// Note that the left and right are considered immutable, so changing them should not be allowed. 
	/// In order to change them you should create a new pair with the new left and/or right.
	/// </summary>
	/// <typeparam name="TLeft">The type of the left parameter</typeparam>
	/// <typeparam name="TRight">The type of the right parameter</typeparam>
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "left", Justification = "Used for clarity")]
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "right", Justification = "Used for clarity")]
	public class Pair<TLeft, TRight>
	{
		/// <summary>
		/// The empty pair, which consists of two default values
		/// </summary>
		public static Pair<TLeft, TRight> Empty = new Pair<TLeft, TRight>(default(TLeft), default(TRight));

		/// <summary>
		/// The left object
		/// </summary>
		protected TLeft LeftInternal;

		/// <summary>
		/// The right object
		/// </summary>
		protected TRight RightInternal;

		#region Constructors
		/// <summary>
		/// Creates a Pair with the specified left and right objects
		/// </summary>
		/// <param name="left">The left object</param>
		/// <param name="right">The right object</param>
		public Pair(TLeft left, TRight right)
		{
			// The base Left and Right setters throw, so this constructor is the only way a plain
			// Pair takes values. A different value needs a new pair.
			LeftInternal = left;
			RightInternal = right;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the left object
		/// </summary>
		public virtual TLeft Left
		{
			get { return LeftInternal; }
			// Assignment is refused here to keep the pair immutable. Only a subclass that
			// overrides the property, such as SerializablePair, can allow it.
			set { throw new System.NotSupportedException(); }
		}

		/// <summary>
		/// Gets or sets the right object
		/// </summary>
		public virtual TRight Right
		{
			get { return RightInternal; }
			set { throw new System.NotSupportedException(); }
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
		public static bool operator ==(Pair<TLeft, TRight> left, Pair<TLeft, TRight> right)
		{
			// This also returns true when both sides are null, so null == null holds.
			if (ReferenceEquals(left, right))
			{
				return true;
			}
			// Casting to object compares references. Using == on the pair types here would call
			// this operator again and recurse without end.
			if ((object)left == null || (object)right == null)
			{
				return false;
			}
			return left.Equals((object)right);
		}

		/// <summary>
		/// Notequals the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>True if pairs are not the same, false otherwise</returns>
		public static bool operator !=(Pair<TLeft, TRight> left, Pair<TLeft, TRight> right)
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
			// A null or non-pair argument becomes null through as, and the typed overload treats
			// null as unequal.
			return Equals(toCompare as Pair<TLeft, TRight>);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Pair{TLeft, TRight}"/> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="Pair{TLeft, TRight}"/> to compare with</param>
		/// <returns>True if the pairs are equal; false otherwise</returns>
		public bool Equals(Pair<TLeft, TRight> obj)
		{
			// This uses the overloaded operator, which returns early for null without calling back
			// into Equals.
			if (obj == null)
			{
				return false;
			}
			return Equals(obj.Left, Left) &&
					Equals(obj.Right, Right);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// The hash is the sum of both sides, and a null side adds 0. For example, (null, 7)
			// with an int right hashes to 7. Equal pairs always produce the same sum, as Equals
			// requires.
			int hashCode = 0;
			if (Left != null)
			{
				hashCode += Left.GetHashCode();
			}
			if (Right != null)
			{
				hashCode += Right.GetHashCode();
			}
			return hashCode;
		}
		#endregion
		#endregion
	}
}
