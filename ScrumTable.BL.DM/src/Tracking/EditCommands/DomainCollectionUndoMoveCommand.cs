/*
 * Records a move of a domain object between collections so it can be undone and redone. The object
 * and both places are identified by id chains instead of object references. Context must be set
 * before CallUndo or CallRedo runs.
 */
using System;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement.Tracking.EditCommands
{
    internal class DomainCollectionUndoMoveCommand<T> : IUndoEditCommand 
        where T : DomainBase, new()
    {

        private readonly ValueChain<Pair<string, Type>> _oldIdChain;
        private readonly ValueChain<Pair<string, Type>> _newIdChain;

        public IDomainContext Context { get; set; }
        /// <summary>
        /// A move command never carries a cause.
        /// </summary>
        public string Cause { get { return null; } }
        public string ElementName { get; private set; }
        public UndoEditType Type { get { return UndoEditType.Move; }}




        internal DomainCollectionUndoMoveCommand(string name, ValueChain<Pair<string, Type>> oldIdChain, 
                                                    ValueChain<Pair<string, Type>> newIdChain)
        {
            PreCondition.AssertNotNull(oldIdChain, "oldIdChain");
            PreCondition.AssertNotNull(newIdChain, "newIdChain");

            _oldIdChain = oldIdChain;
            _newIdChain = newIdChain;
            // A null name is stored as an empty string.
            ElementName = name ?? String.Empty;
        }





        void IUndoEditCommand.CallUndo()
        {
            // The item is found through the new chain and added back into the collection at the
            // old chain's parent.
            PerformCommand(_newIdChain, _oldIdChain);
        }

        void IUndoEditCommand.CallRedo()
        {
            PerformCommand(_oldIdChain, _newIdChain);
        }


        /// <summary>
        /// The object is located through newChain, and oldChain's ParentChain names the collection
        /// it is added to. If either lookup returns null, nothing happens and no error is raised.
        /// </summary>
        private void PerformCommand(ValueChain<Pair<string, Type>> newChain, ValueChain<Pair<string, Type>> oldChain)
        {
            var item = Context.TryGetObjectByChain<T>(newChain);

            if(item != null)
            {
                var coll = Context.TryGetCollectionByChain<T>(oldChain.ParentChain);
                if(coll != null)
                {
                    // Only adds the item; this method removes nothing from the collection the item
                    // is currently in.
                    coll.AddInternal(item);
                }
            }
        }
    }
}
