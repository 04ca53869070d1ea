/*
 * An index record that pairs a raw DataObject, its parent access object and their id chains with
 * an optional data layer object of type T.
 */
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.Common.Serialization
{
	public class DataObjectIndexEntry<T>
	{
		#region Properties

		public int Index { get; private set; }

		public T DataLayerObject { get; set; }

		internal ValueChain<string> DataLayerObjectIds { get; set; }

		public ValueChain<string> RawDataObjectIds { get; private set; }

		public DataObject RawDataObject { get; private set; }

		internal DataAccessObject RawParent { get; private set; }

		internal ValueChain<string> RawParentIds { get; private set; }

		#endregion

		#region Constructor

		internal DataObjectIndexEntry(int index, DataAccessObject parent, ValueChain<string> parentIds, DataObject toIndex, ValueChain<string> toIndexIds)
		{
			Index = index;
			RawParent = parent;
			RawParentIds = parentIds;
			RawDataObject = toIndex;
			RawDataObjectIds = toIndexIds;
		}

		#endregion

		#region Operator Override

		/// <summary>
		/// Returns the type name from base.ToString() followed by the raw object's id chain.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} {1}", base.ToString(), RawDataObjectIds);
		}

		#endregion
	}
}
