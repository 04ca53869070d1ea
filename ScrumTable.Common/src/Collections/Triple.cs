using System;

namespace ScrumTable.Common.Collections
{
    public class Triple<TLeft, TMiddle, TRight> : Pair<TLeft,TRight>
    {
        protected TMiddle MiddleInternal;
        public virtual TMiddle Middle
        {
            get { return MiddleInternal; }
            // The setter always throws, so Middle can be set only through the constructor or by a
            // subclass writing MiddleInternal.
            set { throw new NotSupportedException(); }
        }

        public Triple(TLeft left, TMiddle middle, TRight right) : base(left, right)
        {
            MiddleInternal = middle;
        }

        public static bool operator ==(Triple<TLeft, TMiddle, TRight> left, Triple<TLeft, TMiddle, TRight> right)
        {
            if (ReferenceEquals(left, right)) return true;
            // Casting to object before comparing with null keeps this check from calling the
            // overloaded operator again and recursing.
            if ((object)left == null || (object)right == null) return false;
            return left.Equals(right);
        }

        public static bool operator !=(Triple<TLeft, TMiddle, TRight> left, Triple<TLeft, TMiddle, TRight> right)
        {
            return !(left == right);
        }

        public override bool Equals(object toCompare)
        {
            // A null or non-Triple argument becomes null through the as cast, so the typed
            // overload returns false.
            return Equals(toCompare as Triple<TLeft, TMiddle, TRight>);
        }

        public bool Equals(Triple<TLeft, TMiddle, TRight> obj)
        {
            if ((object)obj == null) return false;
            // object.Equals counts two null components as equal and otherwise calls the stored
            // value's Equals.
            return object.Equals(obj.Left, Left) && 
                object.Equals(obj.Middle, Middle) && 
                object.Equals(obj.Right, Right);
        }

        public override int GetHashCode()
        {
            // Middle's hash is added to the base hash; a null Middle adds nothing.
            var hash = base.GetHashCode();
            if (Middle != null)
                hash += Middle.GetHashCode();
            return hash;
        }
    }
}
