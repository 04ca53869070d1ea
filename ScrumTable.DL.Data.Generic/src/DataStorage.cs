/*
 * Holds one data access object for each kind of data in the ScrumTableV1 schema: projects,
 * iterations, user stories, tasks, bugs, members, teams, reports, attachments, types, transitions
 * and meta. Each one is stored under the name of the schema it serves. Every lifecycle call is
 * passed on to all of them: connect, disconnect, initialized, clear and dispose. The connection
 * calls OnConnected once the loaded cache is in place, and calls OnDisconnected before it disposes
 * the save manager and the cache.
 */
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// The data access objects of a data context, by the name of the schema they serve.
    /// </summary>
    internal class DataStorage : DisposeBase, IDataStorage
    {
        /// <summary>
        /// The key is the string each schema member of ScrumTableV1Schema converts to, and callers
        /// use that same string with the indexer.
        /// </summary>
        private readonly IDictionary<string, DataAccessObjectBase> _dataAccessObjects = new Dictionary<string, DataAccessObjectBase>();

        internal DataStorage(GenericDataContextBase context)
        {
            PreCondition.AssertNotNull(context, "context");

            ScrumTableV1Schema schema = context.Schema;
            // All twelve objects share the same context and are created as soon as the storage is
            // built, before any connection exists.
            _dataAccessObjects[schema.ProjectSchema] = new ProjectDataAccessObject(context);
            _dataAccessObjects[schema.IterationSchema] = new IterationDataAccessObject(context);
            _dataAccessObjects[schema.UserStorySchema] = new UserStoryDataAccessObject(context);
            _dataAccessObjects[schema.TaskSchema] = new TaskDataAccessObject(context);
            _dataAccessObjects[schema.BugSchema] = new BugDataAccessObject(context);
            _dataAccessObjects[schema.MemberSchema] = new MemberDataAccessObject(context);
            _dataAccessObjects[schema.TeamSchema] = new TeamDataAccessObject(context);
            _dataAccessObjects[schema.ReportSchema] = new ReportDataAccessObject(context);
            _dataAccessObjects[schema.AttachmentSchema] = new AttachmentDataAccessObject(context);
            _dataAccessObjects[schema.TypeSchema] = new TypeDataAccessObject(context);
            _dataAccessObjects[schema.TransitionSchema] = new TransitionDataAccessObject(context);
            _dataAccessObjects[schema.MetaSchema] = new MetaDataAccessObject(context);
        }

        public IDataAccessObject this[string name]
        {
            // A name that no schema registered makes the Dictionary indexer throw
            // KeyNotFoundException.
            get { return _dataAccessObjects[name]; }
        }

        public void Clear()
        {
            // Clear is passed on to each object, but the objects stay in the dictionary, so the
            // indexer still returns them afterwards.
            foreach (DataAccessObjectBase dataAccessObject in _dataAccessObjects.Values)
            {
                dataAccessObject.Clear();
            }
        }

        internal void OnConnected()
        {
            foreach (DataAccessObjectBase dataAccessObject in _dataAccessObjects.Values) { dataAccessObject.OnConnected(); }
        }

        internal void OnDisconnected()
        {
            foreach (DataAccessObjectBase dataAccessObject in _dataAccessObjects.Values) { dataAccessObject.OnDisconnected(); }
        }

        /// <summary>
        /// The data of the current project is loaded.
        /// </summary>
        internal void OnInitialized()
        {
            foreach (DataAccessObjectBase dataAccessObject in _dataAccessObjects.Values) { dataAccessObject.OnInitialized(); }
        }

        protected override void ReleaseManagedResources()
        {
            // Each data access object is disposed here, while the dictionary itself keeps its
            // entries.
            foreach (DataAccessObjectBase dataAccessObject in _dataAccessObjects.Values) { dataAccessObject.Dispose(); }
        }
    }
}
