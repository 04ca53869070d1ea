using ScrumTable.Common;

namespace ScrumTable.DL.Data.Generic.Cache {
	public class CacheWorkItemLink : CacheElementBase {
		
		#region Properties

		public int RelatedId { get; set; }

		public string RelatedUnqiueId { get; set; }

		#endregion

		#region Constructors

		internal CacheWorkItemLink(string uniqueId, int relatedId, string relatedUniqueId)
			: base(uniqueId, -1, string.Empty, -1, -1.0d, "Name") {
			PreCondition.AssertNotNullOrEmpty(relatedUniqueId, "relatedUniqueId");
			RelatedId = relatedId;
			RelatedUnqiueId = relatedUniqueId;
		}

		internal CacheWorkItemLink(string uniqueId, int relatedId)
			: base(uniqueId, -1, string.Empty, -1, -1.0d, "Name") {
			RelatedId = relatedId;
			RelatedUnqiueId = string.Empty;
		}

		private CacheWorkItemLink(string uniqueId)
			: base(uniqueId, -1, string.Empty, -1, -1.0d, "Name") {
			RelatedId = -1;
			RelatedUnqiueId = string.Empty;
		}

		#endregion

		#region Operators

		public static bool operator ==(CacheWorkItemLink left, CacheWorkItemLink right) {
			// Checking references first makes two nulls equal.
			if (ReferenceEquals(left, right))
				return true;
			if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
				return false;
			return left.Equals(right);
		}

		public static bool operator !=(CacheWorkItemLink left, CacheWorkItemLink right) {
			return !(left == right);
		}

		#endregion
		#region Conversions

		public override bool Equals(object toCompare) {
			return Equals(toCompare as CacheWorkItemLink);
		}

		public bool Equals(CacheWorkItemLink obj) {
			if (ReferenceEquals(obj, null))
				return false;
			// The related unique id decides equality; links built without one (both empty) compare
			// by RelatedId. UniqueId is ignored.
			if (obj.RelatedUnqiueId == string.Empty && RelatedUnqiueId == string.Empty)
				return obj.RelatedId == RelatedId;
			return obj.RelatedUnqiueId == RelatedUnqiueId;
		}

		/// <summary>
		/// The hash follows RelatedUnqiueId (RelatedId while that is empty), so keep it non-null
		/// and unchanged while the link sits in a hashed collection.
		/// </summary>
		public override int GetHashCode() {
			// ReSharper disable once NonReadonlyFieldInGetHashCode
			return RelatedUnqiueId == string.Empty ? RelatedId.GetHashCode() : RelatedUnqiueId.GetHashCode();
		}
		#endregion

		#region Virtuals

		protected override CacheElementBase CreateCloneInstance() {
			// The clone keeps the same UniqueId and both related ids.
			return new CacheWorkItemLink(UniqueId) {
				RelatedId = RelatedId,
				RelatedUnqiueId = RelatedUnqiueId
			};
		}
		#endregion
	}
}
