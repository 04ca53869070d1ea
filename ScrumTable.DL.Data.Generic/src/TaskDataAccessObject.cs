/*
 * Data access for the tasks of the current project, built on WorkItemDataAccessObjectBase. Each
 * call opens a data access section for the given parent chain and, when the section has a current
 * project, hands the chain to that project's task methods to create, move, list or find tasks.
 * Results are wrapped in new TaskDataObject instances. Without a current project, reads give an
 * empty list or null and writes do nothing.
 */
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// The tasks of the current project, below the chain of the work item (or iteration) they
    /// belong to.
    /// </summary>
    internal class TaskDataAccessObject : WorkItemDataAccessObjectBase
    {
        internal TaskDataAccessObject(GenericDataContextBase context)
            : base(context)
        {
        }

        protected override CacheWorkItemType WorkItemType
        {
            // The base class uses this to filter work item change events; it reads the context's
            // current project, so it throws a NullReferenceException when there is none.
            get { return Context.DataCache.CurrentProject.TaskType; }
        }

        public override IDataObject Insert(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                // Returns null instead of a new task when the section has no current project.
                return (section.CurrentProject == null) ? null : CreateWorkItemDataObject(section.CurrentProject.CreateTask(parentIdChain));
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
                    // The cast requires toMove to be a TaskDataObject; any other data object
                    // throws an InvalidCastException before anything is moved.
                    section.CurrentProject.MoveTask(((TaskDataObject)toMove).WorkItem, parentIdChain, newParentIdChain);
                }
            }
        }

        public override ICollection<IDataObject> GetAll(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                return (section.CurrentProject == null)
                    ? new IDataObject[0]
                    : section.CurrentProject.GetTasks(parentIdChain).Convert<IDataObject, CacheWorkItem>(CreateWorkItemDataObject);
            }
        }

        public override IEnumerable<KeyValuePair<ValueChain<string>, ICollection<IDataObject>>> GetAll()
        {
            // Groups every task of every project by its parent chain, taking each project's own
            // task type rather than the current project's.
            return GetAllOfType(project => project.TaskType);
        }

        public override IDataObject GetById(ValueChain<string> parentIdChain, string id)
        {
            using (DataAccessSection section = EnterDataAccessSection(parentIdChain))
            {
                // Gives null when there is no current project or when no task with that id exists
                // below the chain.
                CacheWorkItem element = (section.CurrentProject == null) ? null : section.CurrentProject.GetTask(parentIdChain, id);
                return (element == null) ? null : CreateWorkItemDataObject(element);
            }
        }

        protected override IDataObject CreateWorkItemDataObject(CacheWorkItem element)
        {
            return new TaskDataObject(this, element);
        }
    }
}
