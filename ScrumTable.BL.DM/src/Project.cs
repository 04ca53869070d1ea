/*
 * Acts as the root domain object of one project and hands out its child collections, each created
 * lazily on first access and bound to the matching storage for its schema. Passing this project as
 * parent scopes every collection's data access to the project's id chain. Loading and saving go
 * through the context's data layer: LoadData imports everything under this project's id chain,
 * SaveData exports with a completion callback. Members, Teams and Iterations are built read-only,
 * while Stories, Bugs and Reports allow adding, removing and clearing.
 */
using ScrumTable.BL.DM.DataManagement.Logging;
using ScrumTable.BL.DM.Properties;
using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Monitoring;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// Represents a project.
    /// </summary>
    public class Project : DomainBase
    {
        /// <summary>
        /// Each field stays null until its property is first read; the property then creates and
        /// caches the collection.
        /// </summary>
        private DomainCollection<Member> _members;
        private DomainCollection<Team> _teams;
        private DomainCollection<Iteration> _iterations;
        private DomainCollection<UserStory> _stories;
        private ScrumItemTypeCollection _scrumItemTypes;
        private DomainCollection<Bug> _bugs;
        private DomainCollection<Report> _reports;

        #region properties

        /// <inheritdoc />
        public override string Name
        {
            get { return DataObject.GetData(Schema.ProjectSchema.Name, string.Empty); }
            set { }
        }

        /// <inheritdoc />
        internal override IDomainCollection ParentCollection
        {
            get { return Context.Projects; }
        }

        /// <inheritdoc />
        internal override System.Collections.ICollection ChildCollections
        {
            // The collections listed here are Members, Iterations, Stories, Bugs and Reports;
            // Teams and Types are not part of this array.
            get { return new IDomainCollection[] { Members, Iterations, Stories, Bugs, Reports }; }
        }

        /// <inheritdoc />
        protected override SchemaBase DomainSchema
        {
            get { return Schema.ProjectSchema; }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Gets the teams.
        /// </summary>
        /// <value>The teams.</value>
        public DomainCollection<Team> Teams
        {
            get
            {
                if (_teams == null)
                {
                    // The true flag makes this collection read-only, so AddNew, Add, Clear and
                    // Remove on it throw NotSupportedException.
                    _teams = new DomainCollection<Team>(true, Context, this, ContextInternal.Data.Storage[Schema.TeamSchema]);
                }
                return _teams;
            }
        }

        /// <summary>
        /// Gets the member collection.
        /// </summary>
        /// <value>The member collection.</value>
        public DomainCollection<Member> Members
        {
            get
            {
                if (_members == null)
                {
                    _members = new DomainCollection<Member>(true, Context, this, ContextInternal.Data.Storage[Schema.MemberSchema]);
                }
                return _members;
            }
        }

        /// <summary>
        /// Gets the iteration collection.
        /// </summary>
        /// <value>The iteration collection.</value>
        public DomainCollection<Iteration> Iterations
        {
            get
            {
                if (_iterations == null)
                {
                    _iterations = new DomainCollection<Iteration>(true, Context, this, ContextInternal.Data.Storage[Schema.IterationSchema]);
                }
                return _iterations;
            }
        }

        /// <summary>
        /// Gets the user-story collection.
        /// </summary>
        /// <value>The user-story collection.</value>
        public DomainCollection<UserStory> Stories
        {
            get
            {
                if (_stories == null)
                {
                    // The false flag allows stories to be added, moved and removed; each such
                    // change is written to the data storage and raises a collection change event.
                    _stories = new DomainCollection<UserStory>(false, Context, this, ContextInternal.Data.Storage[Schema.UserStorySchema]);
                }
                return _stories;
            }
        }

        /// <summary>
        /// Gets the bug collection.
        /// </summary>
        /// <value>The bug collection.</value>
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

        /// <summary>
        /// Gets the scrum item types collection.
        /// </summary>
        /// <value>The scrum item types collection.</value>
        public ScrumItemTypeCollection Types
        {
            get
            {
                if (_scrumItemTypes == null)
                {
                    // Scrum item types use their own collection class, which takes no read-only
                    // flag.
                    _scrumItemTypes = new ScrumItemTypeCollection(Context, this, ContextInternal.Data.Storage[Schema.TypeSchema]);
                }
                return _scrumItemTypes;
            }
        }

        /// <summary>
        /// Gets the report collection.
        /// </summary>
        /// <value>The report collection.</value>
        public DomainCollection<Report> Reports
        {
            get
            {
                if (_reports == null)
                {
                    _reports = new DomainCollection<Report>(false, Context, this, ContextInternal.Data.Storage[Schema.ReportSchema]);
                }
                return _reports;
            }
        }

        /// <summary>
        /// Loads the data of this Project and triggers async callback event.
        /// </summary>
        public void LoadData(IDataImportMonitor dataImportMonitor)
        {
            // A missing monitor is replaced with a NullDataImportMonitor, so ImportData always
            // receives a non-null monitor.
            if (dataImportMonitor == null)
            {
                dataImportMonitor = new NullDataImportMonitor();
            }
            Logger<ActionLogger>.InfoFormat(Resources.LogActProjLoadInitialData, Name, IdChain);
            // The disposal check comes after the log call, so even a call on a disposed project is
            // logged before it throws.
            EnsureNotDisposed();
            // The import is scoped by this project's id chain, so only data under this project is
            // loaded.
            ContextInternal.Data.ImportData(IdChain, dataImportMonitor);
        }

        /// <summary>
        /// Saves the data.
        /// </summary>
        /// <param name="callbackEvent">The callback event.</param>
        public void SaveData(System.AsyncCallback callbackEvent)
        {
            // The callback is passed straight to the data layer; this method neither checks for
            // disposal nor logs.
            ContextInternal.Data.ExportData(callbackEvent);
        }
        #endregion

        #region inherited methods from DomainBase

        protected override void ResetChildCollections()
        {
            // Setting these fields to null makes the next access of each property build a new
            // collection from the storage.
            _members = null;
            _iterations = null;
            _stories = null;
            _bugs = null;
            _reports = null;
        }

        /// <inheritdoc />
        protected override void InitializeMappings()
        {
            base.InitializeMappings();

            // Only Name is mapped, so changes to the project's name field are reported as a change
            // to the Name property.
            PropertySchemaMappings.Add(Schema.ProjectSchema.Name, "Name", null);
        }
        #endregion
    }
}
