using System;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic.Cache
{
    /// <summary>
    /// The data a driver loaded: its projects, the project worked on, and the factory of its
    /// elements. Elements raise change events only while PropagateEvents is set (while changes are
    /// merged back, see EnableEventPropagation).
    /// </summary>
    public class CacheContext : CacheElementBase
    {
        public CacheContext(ScrumTableV1Schema schema)
            : base(Guid.NewGuid().ToString(), -1, string.Empty, -1)
        {
            PreCondition.AssertNotNull(schema, "schema");

            Schema = schema;
            ElementFactory = new CacheElementFactory();
            Projects = new CacheElementList<CacheProject>(null, this, CacheElementCompareMethod.UniqueId);
        }

        public ScrumTableV1Schema Schema { get; private set; }

        public CacheElementFactory ElementFactory { get; private set; }

        public CacheElementList<CacheProject> Projects { get; private set; }

        public CacheProject CurrentProject { get; set; }

        public bool PropagateEvents { get; set; }

        /// <summary>
        /// Set while the saved changes of a project are merged back.
        /// </summary>
        public bool IsInMergeProcess { get; private set; }

        public override CacheContext OwnerContext
        {
            get { return this; }
        }

        public void Import(IEnumerable<CacheProject> projects)
        {
            Projects = new CacheElementList<CacheProject>(projects, this, CacheElementCompareMethod.UniqueId);
        }

        /// <summary>
        /// Raises change events until the result is disposed, then calls the given action.
        /// </summary>
        public IDisposable EnableEventPropagation(Action onEnd)
        {
            bool propagateEvents = PropagateEvents;
            return new DisposeAction(() =>
                {
                    PropagateEvents = propagateEvents;
                    if (onEnd != null) { onEnd(); }
                });
        }

        /// <summary>
        /// Takes the changes of the current project to save them.
        /// </summary>
        public CacheDataChanges GetCurrentChanges()
        {
            return (CurrentProject == null) ? new CacheDataChanges() : CurrentProject.GetChanges();
        }

        /// <summary>
        /// Merges saved changes back into the project they were taken from.
        /// </summary>
        public void MergeCurrentChanges(CacheDataChanges changes)
        {
            PreCondition.AssertNotNull(changes, "changes");

            CacheProject project = (changes.Project == null) ? null : Projects.TryGetById(changes.Project.UniqueId);
            if (project == null)
            {
                return;
            }
            IsInMergeProcess = true;
            try
            {
                project.MergeChanges(changes);
            }
            finally
            {
                IsInMergeProcess = false;
            }
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
            Projects.ForEach(project => project.Dispose());
        }
    }
}
