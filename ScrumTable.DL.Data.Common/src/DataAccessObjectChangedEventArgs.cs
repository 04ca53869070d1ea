/*
 * Event data for a data object that was added to or removed from a data access object. It carries
 * the parent's id chain and the item's own chain, and it carries the object itself when the object
 * was available.
 */
using System;

using ScrumTable.Common;
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.Common
{
	public class DataAccessObjectChangedEventArgs : EventArgs
	{
		#region Properties

		public DataAccessObjectChangedAction Action { get; private set; }

		public ValueChain<string> ParentIdChain { get; private set; }

		public ValueChain<string> ItemIdChain { get; private set; }

		public IDataObject ChangedItem { get; private set; }

		#endregion

		public DataAccessObjectChangedEventArgs(DataAccessObjectChangedAction action, ValueChain<string> parentChain, IDataObject changedItem)
		{
            PreCondition.AssertNotNull(parentChain, "parentChain");
            PreCondition.AssertNotNull(changedItem, "changedItem");

			Action = action;

			// The item chain is built from the parent chain and the object's Id, so the two chains
			// share the same parent part.
			ItemIdChain = new ValueChain<string>(parentChain, changedItem.Id);
			ChangedItem = changedItem;
			ParentIdChain = parentChain;
		}

		/// <summary>
		/// This constructor takes only the id, so ChangedItem stays null. Handlers must allow for a
		/// null ChangedItem.
		/// </summary>
		public DataAccessObjectChangedEventArgs(DataAccessObjectChangedAction action, ValueChain<string> parentChain, string changedItemId)
		{
            PreCondition.AssertNotNull(parentChain, "parentChain");
            PreCondition.AssertNotNull(changedItemId, "changedItemId");

			Action = action;

			ItemIdChain = new ValueChain<string>(parentChain, changedItemId);
			ParentIdChain = parentChain;
		}
	}
}
