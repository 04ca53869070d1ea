/*
 * Gives access to the bugs of the current project. Each call enters a data access section for the
 * parent id chain, asks the section's current project for the bug cache elements, and wraps each
 * one in a BugDataObject through CreateWorkItemDataObject. Without a current project, reads give
 * an empty array or null and updates do nothing. GetAll without a chain goes to the base class
 * with the project's bug type.
 */
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// The bugs of the current project, below the chain of the work item (or iteration) they
    /// belong to.
    /// </summary>
    internal class BugDataAccessObject : WorkItemDataAccessObjectBase
    {
        internal BugDataAccessObject(GenericDataContextBase context)
            : base(context)
        {
        }

        protected override CacheWorkItemType WorkItemType
        {
            get { return Context.DataCache.CurrentProject.BugType; }
        }

        public override IDataObject Insert(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            // The using block leaves the section even when the creation throws.
            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                // Without a current project no bug is created, and null is returned instead of a
                // data object.
                return (section.CurrentProject == null) ? null : CreateWorkItemDataObject(section.CurrentProject.CreateBug(parentIdChain));
            }
        }

        public override void Update(ValueChain<string> parentIdChain, IDataObject toMove, ValueChain<string> newParentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");
            PreCondition.AssertNotNull(toMove, "toMove");
            PreCondition.AssertNotNull(newParentIdChain, "newParentIdChain");

            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                if (section.CurrentProject != null)
                {
                    // The cast expects toMove to be a BugDataObject, and any other IDataObject
                    // throws InvalidCastException. The bug's work item is moved from parentIdChain
                    // to newParentIdChain within the project.
                    section.CurrentProject.MoveBug(((BugDataObject)toMove).WorkItem, parentIdChain, newParentIdChain);
                }
            }
        }

        public override ICollection<IDataObject> GetAll(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                // Gives an empty array rather than null when no project is current, so callers can
                // enumerate the result directly.
                return (section.CurrentProject == null)
                    ? new IDataObject[0]
                    : section.CurrentProject.GetBugs(parentIdChain).Convert<IDataObject, CacheWorkItem>(CreateWorkItemDataObject);
            }
        }

        public override IEnumerable<KeyValuePair<ValueChain<string>, ICollection<IDataObject>>> GetAll()
        {
            return GetAllOfType(project => project.BugType);
        }

        public override IDataObject GetById(ValueChain<string> parentIdChain, string id)
        {
            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                // Null comes back in two cases: when no project is current, and when the project
                // has no bug with this id under the chain.
                CacheWorkItem element = (section.CurrentProject == null) ? null : section.CurrentProject.GetBug(parentIdChain, id);
                return (element == null) ? null : CreateWorkItemDataObject(element);
            }
        }

        /// <summary>
        /// Every bug element this object returns is wrapped here. Each is a BugDataObject with this
        /// access object as its parent.
        /// </summary>
        protected override IDataObject CreateWorkItemDataObject(CacheWorkItem element)
        {
            return new BugDataObject(this, element);
        }
    }
}
