namespace ScrumTable.DL.Data.Generic
{
    using System.Collections.Generic;
    using ScrumTable.Common;
    using ScrumTable.Common.Collections;
    using ScrumTable.DL.Data.Common;
    using ScrumTable.DL.Data.Generic.Cache;

    /// <summary>
    /// The user story data access object.
    /// </summary>
    internal class UserStoryDataAccessObject : WorkItemDataAccessObjectBase
    {
        /// <summary>
        /// Gets the work item type for user stories.
        /// </summary>
        protected override CacheWorkItemType WorkItemType
        {
            get
            {
                // Reads the type from the current project each time; it is null if that project
                // lacks a user story type.
                return this.Context.DataCache.CurrentProject.UserStoryType;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserStoryDataAccessObject"/> class.
        /// </summary>
        /// <param name="context">The parent context.</param>
        internal UserStoryDataAccessObject(GenericDataContextBase context)
            : base(context)
        {
        }

        /// <summary>
        /// Creates a user stories.
        /// </summary>
        /// <param name="parentIdChain">The parent id chain.</param>
        /// <returns>The new user story object.</returns>
        public override IDataObject Insert(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (DataAccessSection current = this.EnterDataAccessSection(parentIdChain))
            {
                // With no project for the chain, callers get null rather than an exception.
                if (current.CurrentProject == null)
                {
                    return null;
                }

                return CreateWorkItemDataObject(current.CurrentProject.CreateUserStory(parentIdChain));
            }
        }

        /// <summary>
        /// Moves a user story from one iteration to another.
        /// </summary>
        /// <param name="parentIdChain">The old parent id chain.</param>
        /// <param name="toMove">The user story to move.</param>
        /// <param name="newParentIdChain">The new parent id chain.</param>
        public override void Update(ValueChain<string> parentIdChain, IDataObject toMove, ValueChain<string> newParentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");
            PreCondition.AssertNotNull(toMove, "toMove");
            PreCondition.AssertNotNull(newParentIdChain, "newParentIdChain");

            using (DataAccessSection current = this.EnterDataAccessSection(parentIdChain))
            {
                if (current.CurrentProject == null)
                {
                    return;
                }

                // The cast requires the object to be a UserStoryDataObject; any other IDataObject
                // throws an InvalidCastException.
                current.CurrentProject.MoveUserStory(((UserStoryDataObject)toMove).WorkItem, parentIdChain, newParentIdChain);
            }
        }

        /// <summary>
        /// Gets all work items of one parent.
        /// </summary>
        /// <param name="parentIdChain">The id chain of the parent.</param>
        /// <returns>All work items of the given parent.</returns>
        public override ICollection<IDataObject> GetAll(ValueChain<string> parentIdChain)
        {
            PreCondition.AssertNotNull(parentIdChain, "parentIdChain");

            using (DataAccessSection current = this.EnterDataAccessSection(parentIdChain))
            {
                if (current.CurrentProject == null)
                {
                    // An empty array is returned instead of null, so callers can always enumerate
                    // the result.
                    return new IDataObject[] { };
                }

                return current.CurrentProject.GetUserStories(parentIdChain).Convert<IDataObject, CacheWorkItem>(CreateWorkItemDataObject);
            }
        }

        /// <summary>
        /// Gets all work items once.
        /// </summary>
        /// <returns>A list of work items and their parent containing all user stories.</returns>
        public override IEnumerable<KeyValuePair<ValueChain<string>, ICollection<IDataObject>>> GetAll()
        {
            // The result is keyed by parent chain; each project adds one entry per iteration plus
            // one for its product backlog.
            IDictionary<ValueChain<string>, ICollection<IDataObject>> listToReturn = new Dictionary<ValueChain<string>, ICollection<IDataObject>>();

            using (DataAccessSection current = this.EnterDataAccessSection())
            {
                foreach (CacheProject project in current.Connection.DataCache.Projects)
                {
                    // Get all user stories and their children from the 
                    // iterations
                    foreach (CacheIteration iteration in project.Iterations)
                    {
                        ValueChain<string> parentId = new ValueChain<string>(project.UniqueId, iteration.UniqueId);
                        // Calls the chain overload, which opens its own access section inside the
                        // outer one.
                        listToReturn[parentId] = this.GetAll(parentId);
                    }

                    // Get all user stories of the product backlog with
                    // their children
                    ValueChain<string> parentId2 = new ValueChain<string>(project.UniqueId);
                    // The chain with only the project id gives the product backlog, stories not in
                    // any iteration.
                    listToReturn[parentId2] = this.GetAll(parentId2);
                }
            }

            return listToReturn;
        }

        /// <summary>
        /// Gets a work items by id.
        /// </summary>
        /// <param name="parentIdChain">The parent id chain of the work item.</param>
        /// <param name="id">The id of the work item.</param>
        /// <returns>The work item corresponding with the given id chain.</returns>
        public override IDataObject GetById(ValueChain<string> parentIdChain, string id)
        {
            using (DataAccessSection current = this.EnterDataAccessSection(parentIdChain))
            {
                if (current.CurrentProject == null)
                {
                    return null;
                }

                CacheWorkItem element = current.CurrentProject.GetUserStory(parentIdChain, id);
                if (element != null)
                {
                    return CreateWorkItemDataObject(element);
                }
            }

            // Reached both when the project is missing and when no user story matches the id.
            return null;
        }

        /// <summary>
        /// Creates the user story data object.
        /// </summary>
        /// <param name="element">The user story data.</param>
        /// <returns>The work item data object.</returns>
        protected override IDataObject CreateWorkItemDataObject(CacheWorkItem element)
        {
            return new UserStoryDataObject(this, element);
        }
    }
}
