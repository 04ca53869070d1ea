/*
 * Wraps the data object of an iteration. Its start and end dates are editable with undo, and its
 * name is read-only. It lazily builds two child collections, of user stories and of bugs, over the
 * data context's storage with itself as their parent. These two collections are what
 * LoadChildData, SearchCollection and the context's id-chain lookups walk through.
 * ResetChildCollections drops them on disposal so they are built again on next use.
 */
using System;
using System.Collections;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// An iteration (sprint) of a project with the user stories and bugs planned for it.
    /// </summary>
    public class Iteration : DomainBase
    {
        /// <summary>
        /// Caches filled on first access of Stories and Bugs and cleared by ResetChildCollections.
        /// </summary>
        private DomainCollection<UserStory> _stories;
        private DomainCollection<Bug> _bugs;

        public override string Name
        {
            get { return DataObject.GetData(Schema.IterationSchema.Name, string.Empty); }
            // Assigned names are discarded; the name only changes when the data layer changes it.
            set { }
        }

        public DateTime StartTime
        {
            // An unset date reads as DateTime.MinValue, and EndTime does the same.
            get { return DataObject.GetData(Schema.IterationSchema.StartTime, DateTime.MinValue); }
            set { SetDataWithUndoAction(Schema.IterationSchema.StartTime, value); }
        }

        public DateTime EndTime
        {
            get { return DataObject.GetData(Schema.IterationSchema.EndTime, DateTime.MinValue); }
            set { SetDataWithUndoAction(Schema.IterationSchema.EndTime, value); }
        }

        public DomainCollection<UserStory> Stories
        {
            get
            {
                if (_stories == null)
                {
                    // The iteration itself is passed as the parent, so each story's IdChain runs
                    // through this iteration's id.
                    _stories = new DomainCollection<UserStory>(false, Context, this, ContextInternal.Data.Storage[Schema.UserStorySchema]);
                }
                return _stories;
            }
        }

        public DomainCollection<Bug> Bugs
        {
            get
            {
                if (_bugs == null)
                {
                    _bugs = new DomainCollection<Bug>(false, Context, this, ContextInternal.Data.Storage[Schema.BugSchema]);
                }
                return _bugs;
            }
        }

        internal override IDomainCollection ParentCollection
        {
            // Requires a parent, whose child collection of Iteration items is returned.
            get { return Parent.SearchCollection<Iteration>(); }
        }

        internal override ICollection ChildCollections
        {
            // This order decides which collection an id-only chain lookup tries first.
            get { return new IDomainCollection[] { Stories, Bugs }; }
        }

        protected override SchemaBase DomainSchema
        {
            get { return Schema.IterationSchema; }
        }

        protected override void ResetChildCollections()
        {
            // Nulling the fields makes the next access build new collections.
            _stories = null;
            _bugs = null;
        }

        protected override void InitializeMappings()
        {
            base.InitializeMappings();
            // Mapping Name lets the data layer's changes to it be announced as "Name", even though
            // its setter never writes.
            PropertySchemaMappings.Add(Schema.IterationSchema.Name, "Name", null);
            PropertySchemaMappings.Add(Schema.IterationSchema.StartTime, "StartTime", true);
            PropertySchemaMappings.Add(Schema.IterationSchema.EndTime, "EndTime", true);
        }
    }
}
