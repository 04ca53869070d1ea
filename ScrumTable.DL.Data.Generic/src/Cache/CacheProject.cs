/*
 * Holds the cached data of one project: its teams, members and work item types, which are set at
 * construction, and its iterations, reports and work item store, which start empty and are
 * replaced as a whole by ImportData. Work items are addressed by id chains that start with the
 * project's unique id; a chain holding only that id names the product backlog, and a chain of
 * project and iteration ids names a sprint backlog. The user story, task and bug types are looked
 * up by name from the owner context's schema when first read, then kept in fields. GetChanges
 * packs changed buckets and cloned identities into a CacheDataChanges, and MergeChanges applies
 * such a set back to the iterations and work items.
 */
namespace ScrumTable.DL.Data.Generic.Cache
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ScrumTable.Common;
    using ScrumTable.Common.Collections;
    using ScrumTable.Common.Logging;
    using ScrumTable.Common.Net;
    using ScrumTable.DL.Data.Generic.Properties;
    using ScrumTable.DL.Data.Schema;

    /// <summary>
    /// Contains all information for a specific project.
    /// </summary>
    public class CacheProject : CacheElementBase
    {
        #region Member variables

        /// <summary>
        /// Caches the work item type defining user stories.
        /// </summary>
        private CacheWorkItemType _userStoryType;

        /// <summary>
        /// Caches the work item type defining tasks.
        /// </summary>
        private CacheWorkItemType _taskType;

        /// <summary>
        /// Caches the work item type defining bugs.
        /// </summary>
        private CacheWorkItemType _bugType;

        #endregion Member variables

        #region Properties

        /// <summary>
        /// Gets the project itself.
        /// </summary>
        public override CacheProject Project
        {
            get
            {
                // The project is its own root, so this.Project.OwnerContext in the type getters
                // below is this project's own context.
                return this;
            }
        }

        /// <summary>
        /// Gets the project portal url.
        /// </summary>
        public ServiceRegistration ProjectPortal
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the reporting portal url.
        /// </summary>
        public ServiceRegistration ReportingPortal
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets all members of the project.
        /// </summary>
        public CacheElementList<CacheMember> Members
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the teams of this project.
        /// </summary>
        public CacheElementList<CacheTeam> Teams
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the reports of this project.
        /// </summary>
        public CacheElementList<CacheReport> Reports
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the work item type defining user stories.
        /// </summary>
        public CacheWorkItemType UserStoryType
        {
            get
            {
                if (_userStoryType == null)
                {
                    // TryGetByName may find nothing, leaving the field null; Validate turns that
                    // null into a CacheMissingWorkItemTypeException.
                    _userStoryType = WorkItemTypes.TryGetByName(this.Project.OwnerContext.Schema.UserStorySchema.SchemaMappedName);
                }

                return _userStoryType;
            }
        }

        /// <summary>
        /// Gets the work item type defining tasks.
        /// </summary>
        public CacheWorkItemType TaskType
        {
            get
            {
                if (_taskType == null)
                {
                    _taskType = WorkItemTypes.TryGetByName(this.Project.OwnerContext.Schema.TaskSchema.SchemaMappedName);
                }

                return _taskType;
            }
        }

        /// <summary>
        /// Gets the work item type defining bugs.
        /// </summary>
        public CacheWorkItemType BugType
        {
            get
            {
                if (_bugType == null)
                {
                    _bugType = WorkItemTypes.TryGetByName(this.Project.OwnerContext.Schema.BugSchema.SchemaMappedName);
                }

                return _bugType;
            }
        }

        /// <summary>
        /// Gets all iterations defined for this project.
        /// </summary>
        public CacheElementList<CacheIteration> Iterations
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets all work items defined for this project.
        /// </summary>
        public CacheWorkItemStore WorkItems
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets all work item types.
        /// </summary>
        public CacheElementList<CacheWorkItemType> WorkItemTypes
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the last save time.
        /// </summary>
        public DateTime LastSaveTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to true only by ImportData; until then Iterations, Reports and WorkItems are the
        /// empty collections made by the constructor.
        /// </summary>
        internal bool IsDataImported
        {
            get;
            private set;
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Both portals are required. Teams, members and work item types come in here, while
        /// iterations, reports and work items start from null sources and arrive later through
        /// ImportData. LastSaveTime starts at DateTime.MinValue, so the first change set passed to
        /// MergeChanges always passes the &gt;= check.
        /// </summary>
        internal CacheProject(string unqiueId, int id, string name, ServiceRegistration projectPortal, ServiceRegistration reportingPortal, IEnumerable<CacheTeam> teams, IEnumerable<CacheMember> members, IEnumerable<CacheWorkItemType> workItemTypes)
            : base(unqiueId, id, name, -1, -1.0, "Name")
        {
            PreCondition.AssertNotNull(projectPortal, "projectPortal");
            PreCondition.AssertNotNull(reportingPortal, "reportingPortal");

            this.LastSaveTime = DateTime.MinValue;
            this.ProjectPortal = projectPortal;
            this.ReportingPortal = reportingPortal;
            this.Teams = new CacheElementList<CacheTeam>(teams, this, CacheElementCompareMethod.UniqueId);
            this.Members = new CacheElementList<CacheMember>(members, this, CacheElementCompareMethod.UniqueId);
            this.WorkItems = new CacheWorkItemStore(null, this);
            this.WorkItemTypes = new CacheElementList<CacheWorkItemType>(workItemTypes, this, CacheElementCompareMethod.UniqueId);
            this.Iterations = new CacheElementList<CacheIteration>(null, this, CacheElementCompareMethod.UniqueId);
            this.Reports = new CacheElementList<CacheReport>(null, this, CacheElementCompareMethod.UniqueId);
        }

        #endregion Constructor

        #region Public functionality

        /// <summary>
        /// Adds the identities of the project, its teams, members, work items and iterations to
        /// target; reports and work item types are not visited.
        /// </summary>
        public override void CloneIdentities(CacheIdentityStore target)
        {
            base.CloneIdentities(target);
            this.Teams.CloneIdentities(target);
            this.Members.CloneIdentities(target);
            this.WorkItems.CloneIdentities(target);
            this.Iterations.CloneIdentities(target);
        }

        /// <summary>
        /// Builds new collection objects rather than filling the old ones, so a reference to
        /// Iterations, Reports or WorkItems taken before this call still points at the previous,
        /// empty collection.
        /// </summary>
        public void ImportData(IList<CacheIteration> iterations, IList<CacheReport> reports, IDictionary<int, CacheWorkItem> workItemPool)
        {
            this.Iterations = new CacheElementList<CacheIteration>(iterations, this, CacheElementCompareMethod.UniqueId);
            this.Reports = new CacheElementList<CacheReport>(reports, this, CacheElementCompareMethod.UniqueId);
            this.WorkItems = new CacheWorkItemStore(workItemPool, this);
            this.IsDataImported = true;
        }

        #endregion Public functionality

        #region Internal functionality

        internal CacheDataChanges GetChanges()
        {
            // A fresh identity store is filled first, so the change set carries its own identity
            // snapshot next to the changed iteration and work item buckets.
            CacheIdentityStore identityStore = new CacheIdentityStore();
            this.CloneIdentities(identityStore);

            return new CacheDataChanges(this, this.Iterations.ExtractChangedBuckets(), this.WorkItems.ExtractChangedBuckets(), identityStore);
        }

        internal void MergeChanges(CacheDataChanges changes)
        {
            PreCondition.AssertNotNull(changes, "changes");

            // Remember latest save time
            if (changes.LastSaveTime >= this.LastSaveTime)
            {
                // The save time only moves forward: a change set stamped earlier than the stored
                // time is still merged, but it leaves LastSaveTime unchanged; an equal or later
                // stamp replaces it.
                this.LastSaveTime = changes.LastSaveTime;
            }

            // Sync iterations
            if (changes.IterationsToSync.Count > 0)
            {
                // Each dictionary entry's value supplies both the bucket and the element for one
                // merge item; an empty set skips the merge call entirely.
                this.Iterations.MergeChanges(changes.IterationsToSync.Select((iterSavePair) => new CacheElementMergeInfo<CacheIteration>(iterSavePair.Value.Bucket, iterSavePair.Value)));
            }

            // Sync work items
            if (changes.WorkItemsToSync.Count > 0)
            {
                this.WorkItems.MergeChanges(changes.WorkItemsToSync.Select((wiSavePair) => new CacheElementMergeInfo<CacheWorkItem>(wiSavePair.Value.Bucket, wiSavePair.Value)));
            }
        }

        internal ICollection<CacheWorkItem> GetProductBacklog()
        {
            using (new TimeLogger<CacheProject>(true, "GetProductBacklog"))
            {
                // The product backlog is the set of user stories whose parent chain holds only the
                // project id, with no iteration id.
                return this.WorkItems.GetChildren(new ValueChain<string>(this.UniqueId), this.UserStoryType);
            }
        }

        internal ICollection<CacheWorkItem> GetSprintBacklog(CacheIteration iteration)
        {
            using (new TimeLogger<CacheProject>(true, "GetSprintBacklog"))
            {
                // A sprint backlog uses the two-link chain of project id then iteration id,
                // filtered to the user story type.
                return this.WorkItems.GetChildren(new ValueChain<string>(this.UniqueId, iteration.UniqueId), this.UserStoryType);
            }
        }

        internal ICollection<CacheWorkItem> GetUserStories(ValueChain<string> parentIdChain)
        {
            using (new TimeLogger<CacheProject>(true, "GetUserStories"))
            {
                return this.WorkItems.GetChildren(parentIdChain, this.UserStoryType);
            }
        }

        /// <summary>
        /// The chain's last link is the item's own id and the rest is its parent path; for example
        /// the chain (project, iteration, story) looks up story under (project, iteration).
        /// </summary>
        internal CacheWorkItem TryGetWorkItem(ValueChain<string> parentIdChain)
        {
            using (new TimeLogger<CacheProject>(true, "TryGetWorkItem"))
            {
                // This method will be always called with an id for a user story.
                // This is because it will be called when we do create a task, bug or attachment.
                // And this will only happen if we know the user story where the task, bug or 
                // attachment will be created.
                //
                // There is no use case for providing parentIdChain including a task, because that id
                // is not known in the front end by default and this functionality is only called by the 
                // front end.
                // Therefore we can use TryGetChild without a work item type filter.
                return this.WorkItems.TryGetChild(parentIdChain.ParentChain, parentIdChain.Top, null);
            }
        }

        internal ICollection<CacheWorkItem> GetTasks(ValueChain<string> parentIdChain)
        {
            using (new TimeLogger<CacheProject>(true, "GetTasks"))
            {
                return this.WorkItems.GetChildren(parentIdChain, this.TaskType);
            }
        }

        internal ICollection<CacheWorkItem> GetBugs(ValueChain<string> parentIdChain)
        {
            using (new TimeLogger<CacheProject>(true, "GetBugs"))
            {
                return this.WorkItems.GetChildren(parentIdChain, this.BugType);
            }
        }

        internal CacheWorkItem GetUserStory(ValueChain<string> parentIdChain, string userStoryId)
        {
            using (new TimeLogger<CacheProject>(true, "GetUserStory"))
            {
                return this.WorkItems.TryGetChild(parentIdChain, userStoryId, this.UserStoryType);
            }
        }

        internal CacheWorkItem GetTask(ValueChain<string> parentIdChain, string taskId)
        {
            using (new TimeLogger<CacheProject>(true, "GetTask"))
            {
                return this.WorkItems.TryGetChild(parentIdChain, taskId, this.TaskType);
            }
        }

        internal CacheWorkItem GetBug(ValueChain<string> parentIdChain, string bugId)
        {
            using (new TimeLogger<CacheProject>(true, "GetBug"))
            {
                return this.WorkItems.TryGetChild(parentIdChain, bugId, this.BugType);
            }
        }

        /// <summary>
        /// Throws ArgumentException when no work item matches the chain; otherwise the new
        /// attachment is added to that item's Attachments before it is returned, so the caller gets
        /// an attachment that is already linked.
        /// </summary>
        internal CacheAttachment CreateAttachment(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (new TimeLogger<CacheProject>(true, "CreateAttachment"))
            {
                CacheWorkItem workItem = TryGetWorkItem(parentIdChain);
                if (workItem == null)
                {
                    throw new ArgumentException(String.Format(Resources.ExcCacheProjWorkItemNotFound, parentIdChain));
                }

                CacheAttachment attachment = this.OwnerContext.ElementFactory.CreateAttachment(Resources.DatTfsProjCreateNewAttachment, -1, string.Empty, null);
                workItem.Attachments.Add(attachment);

                return attachment;
            }
        }

        /// <summary>
        /// parentIdChain must end with the id of the user story that receives the task; the full
        /// chain is the key under which the task goes into WorkItems.
        /// </summary>
        internal CacheWorkItem CreateTask(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (new TimeLogger<CacheProject>(true, "CreateTask"))
            {
                // Create task
                CacheWorkItem workItem = this.OwnerContext.ElementFactory.CreateWorkItem(this.TaskType);
                workItem.Name = Resources.DatTfsProjCreateNewTask;
                // The iteration is looked up from the id at SubChain(1).Bottom of the chain;
                // CreateBug and CreateUserStory use the same lookup, so a new item takes the
                // iteration its chain names.
                workItem.Iteration = this.Iterations.TryGetById(parentIdChain.SubChain(1).Bottom);
                this.WorkItems.Add(parentIdChain, workItem);

                // Link to user story
                CacheWorkItem userStory = GetUserStory(parentIdChain.ParentChain, parentIdChain.Top);
                // The task is already in the store at this point; if no user story is found under
                // the chain, the task stays there with no parent link.
                if (userStory != null)
                {
                    // The link is built from the new item's Id and UniqueId, the same pair the
                    // move methods use to remove and re-add links.
                    userStory.ChildLinks.Add(this.OwnerContext.ElementFactory.CreateWorkItemLink(workItem.Id, workItem.UniqueId));
                }

                return workItem;
            }
        }

        /// <summary>
        /// Works like CreateTask but with the bug type and bug name: the bug goes into the store
        /// under the full chain, then it is linked to the story at the chain's top when that story
        /// exists.
        /// </summary>
        internal CacheWorkItem CreateBug(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (new TimeLogger<CacheProject>(true, "CreateBug"))
            {
                // Create bug
                CacheWorkItem workItem = this.OwnerContext.ElementFactory.CreateWorkItem(this.BugType);
                workItem.Name = Resources.DatTfsProjCreateNewBug;
                workItem.Iteration = this.Iterations.TryGetById(parentIdChain.SubChain(1).Bottom);
                this.WorkItems.Add(parentIdChain, workItem);

                // Link to user story
                CacheWorkItem userStory = GetUserStory(parentIdChain.ParentChain, parentIdChain.Top);
                if (userStory != null)
                {
                    userStory.ChildLinks.Add(this.OwnerContext.ElementFactory.CreateWorkItemLink(workItem.Id, workItem.UniqueId));
                }

                return workItem;
            }
        }

        /// <summary>
        /// Both chains must end in the id of an existing user story, because neither lookup is
        /// checked for null. Only the links and the iteration change; the task is not filed again
        /// in WorkItems under a new chain.
        /// </summary>
        internal void MoveTask(CacheWorkItem toMove, ValueChain<string> oldUserStoryId, ValueChain<string> newUserStoryId)
        {
            using (new TimeLogger<CacheProject>(true, "MoveTask"))
            {
                PreCondition.AssertNotNull(toMove, "toMove");

                CacheWorkItem oldUserStory = GetUserStory(oldUserStoryId.ParentChain, oldUserStoryId.Top);
                CacheWorkItem newUserStory = GetUserStory(newUserStoryId.ParentChain, newUserStoryId.Top);

                oldUserStory.ChildLinks.Remove(this.OwnerContext.ElementFactory.CreateWorkItemLink(toMove.Id, toMove.UniqueId));
                // The task takes the new story's iteration, not an iteration looked up from the
                // chain as MoveBug does.
                toMove.Iteration = newUserStory.Iteration;
                newUserStory.ChildLinks.Add(this.OwnerContext.ElementFactory.CreateWorkItemLink(toMove.Id, toMove.UniqueId));
            }
        }

        internal void MoveUserStory(CacheWorkItem toMove, ValueChain<string> oldParentIdChain, ValueChain<string> newParentIdChain)
        {
            using (new TimeLogger<CacheProject>(true, "MoveUserStory"))
            {
                PreCondition.AssertNotNull(toMove, "toMove");

                // The tasks are gathered through the chain made from the old parent chain and the
                // story's unique id, before the story's iteration is changed; bugs are not
                // collected.
                ICollection<CacheWorkItem> children = GetTasks(new ValueChain<string>(oldParentIdChain, toMove.UniqueId));

                toMove.Iteration = this.Iterations.TryGetById(newParentIdChain.SubChain(1).Bottom);

                foreach (CacheWorkItem child in children)
                {
                    // Each task found ends up with the same iteration as its story, which may be
                    // null if the new chain names no known iteration.
                    child.Iteration = toMove.Iteration;
                }
            }
        }

        internal void MoveBug(CacheWorkItem toMove, ValueChain<string> oldParentIdChain, ValueChain<string> newParentIdChain)
        {
            using (new TimeLogger<CacheProject>(true, "MoveBug"))
            {
                PreCondition.AssertNotNull(toMove, "toMove");

                // Unlike MoveTask, either user story may be missing: each link step runs only when
                // its story is found.
                CacheWorkItem oldUserStory = GetUserStory(oldParentIdChain.ParentChain, oldParentIdChain.Top);
                CacheWorkItem newUserStory = GetUserStory(newParentIdChain.ParentChain, newParentIdChain.Top);

                if (oldUserStory != null)
                {
                    oldUserStory.ChildLinks.Remove(this.OwnerContext.ElementFactory.CreateWorkItemLink(toMove.Id, toMove.UniqueId));
                }

                // The bug's iteration comes from the new chain's SubChain(1).Bottom id, so it
                // changes even when no new user story is found.
                toMove.Iteration = this.Iterations.TryGetById(newParentIdChain.SubChain(1).Bottom);

                if (newUserStory != null)
                {
                    newUserStory.ChildLinks.Add(this.OwnerContext.ElementFactory.CreateWorkItemLink(toMove.Id, toMove.UniqueId));
                }
            }
        }

        /// <summary>
        /// Unlike tasks and bugs, a user story gets no parent link; it is only added to WorkItems
        /// under parentIdChain, with the iteration named by that chain.
        /// </summary>
        internal CacheWorkItem CreateUserStory(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (new TimeLogger<CacheProject>(true, "CreateUserStory"))
            {
                CacheWorkItem workItem = this.OwnerContext.ElementFactory.CreateWorkItem(this.UserStoryType);
                workItem.Iteration = this.Iterations.TryGetById(parentIdChain.SubChain(1).Bottom);
                workItem.Name = Resources.DatTfsProjCreateNewUserStory;
                this.WorkItems.Add(parentIdChain, workItem);
                return workItem;
            }
        }

        /// <summary>
        /// Reading each type property also runs its lazy lookup. The checks run in the order user
        /// story, bug, task, and the first missing type throws with its mapped name, so later types
        /// are not checked.
        /// </summary>
        internal void Validate()
        {
            if (this.UserStoryType == null)
            {
                throw new CacheMissingWorkItemTypeException(OwnerContext.Schema.UserStorySchema.SchemaMappedName);
            }

            if (this.BugType == null)
            {
                throw new CacheMissingWorkItemTypeException(OwnerContext.Schema.BugSchema.SchemaMappedName);
            }

            if (this.TaskType == null)
            {
                throw new CacheMissingWorkItemTypeException(OwnerContext.Schema.TaskSchema.SchemaMappedName);
            }
        }

        #endregion Internal functionality

        /// <summary>
        /// Releases the managed resources.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();

            // Disposes the teams, members, iterations and work items held at this moment; after
            // ImportData these are the imported iterations and work items.
            Teams.ForEach((CacheTeam team) => team.Dispose());
            Members.ForEach((CacheMember member) => member.Dispose());
            Iterations.ForEach((CacheIteration iteration) => iteration.Dispose());
            WorkItems.ForEach((CacheWorkItem workItem) => workItem.Dispose());
        }
    }
}
