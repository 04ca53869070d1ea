/*
 * Shared base for data access over the work items of one type. Subclasses supply the type and the
 * way a cache work item is wrapped. The base lists the work items of a type per parent chain
 * across all projects and, once initialized, listens to the current project's work item list so
 * that adds and removes of its own type are passed on as change events. OnInitialized hooks that
 * listener and OnDisconnected unhooks it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Cache;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// Reads and writes the work items of one type; tells its listeners when one of them is
    /// added to or removed from a place in the project's tree.
    /// </summary>
    internal abstract class WorkItemDataAccessObjectBase : DataAccessObjectBase
    {
        protected WorkItemDataAccessObjectBase(GenericDataContextBase context)
            : base(context)
        {
        }

        protected abstract CacheWorkItemType WorkItemType { get; }

        protected abstract IDataObject CreateWorkItemDataObject(CacheWorkItem element);

        /// <summary>
        /// All work items of the type in all projects, by the chain they are found below.
        /// </summary>
        protected IEnumerable<KeyValuePair<ValueChain<string>, ICollection<IDataObject>>> GetAllOfType(Func<CacheProject, CacheWorkItemType> typeOfProject)
        {
            IDictionary<ValueChain<string>, ICollection<IDataObject>> all = new Dictionary<ValueChain<string>, ICollection<IDataObject>>();
            using (DataAccessSection section = EnterDataAccessSection())
            {
                foreach (CacheProject project in section.Connection.DataCache.Projects)
                {
                    CacheWorkItemType type = typeOfProject(project);
                    // Only parent chains are gathered, each once, from the buckets that hold an
                    // element of the type, and FillLevel then builds the objects for each chain;
                    // two tasks below one parent and one below another give two chains.
                    foreach (ValueChain<string> parentChain in project.WorkItems.Buckets.Where(pair => pair.Value.Element.Type == type).Select(pair => pair.Key.ParentChain).Distinct().ToList())
                    {
                        FillLevel(all, parentChain.ToArray());
                    }
                }
            }
            return all;
        }

        internal override void OnInitialized()
        {
            // Only the project that is current at initialization is hooked, so work items of other
            // projects raise no events here.
            Context.DataCache.CurrentProject.WorkItems.WorkItemChange += OnWorkItemChange;
        }

        internal override void OnDisconnected()
        {
            // Each link is checked so that a missing cache, project or list just skips the
            // unhooking instead of throwing.
            if (Context.DataCache != null && Context.DataCache.CurrentProject != null && Context.DataCache.CurrentProject.WorkItems != null)
            {
                Context.DataCache.CurrentProject.WorkItems.WorkItemChange -= OnWorkItemChange;
            }
        }

        private void OnWorkItemChange(object sender, CacheElementListChangedEventArgs<CacheWorkItem> e)
        {
            // The list holds work items of every type, so events for other types are dropped here.
            if (e.Bucket.Element.Type != WorkItemType)
            {
                return;
            }
            switch (e.ChangeAction)
            {
                case CacheElementListChangeAction.Add:
                    // An add carries a new data object for the item, a remove carries only its
                    // unique id, and any other change action is ignored.
                    OnDataAccessObjectChanged(new DataAccessObjectChangedEventArgs(DataAccessObjectChangedAction.Add, e.ParentChain, CreateWorkItemDataObject(e.Bucket.Element)));
                    break;
                case CacheElementListChangeAction.Remove:
                    OnDataAccessObjectChanged(new DataAccessObjectChangedEventArgs(DataAccessObjectChangedAction.Remove, e.ParentChain, e.Bucket.Element.UniqueId));
                    break;
            }
        }
    }
}
