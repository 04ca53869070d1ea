/*
 * Loads one project from Team Foundation Server into the cache. LoadData runs the whole load
 * through an AsyncCall. StartLoadProjectData opens a connection and wraps it in a DataLoadContext,
 * then fills member picture URLs synchronously. It then starts a chain of asynchronous stages,
 * each started by the previous stage's callback: reports, then iterations, user stories, tasks and
 * bugs. Each stage collects its results in the context. The last callback imports everything into
 * the CacheProject only when no stage failed, then disposes the context. Progress and errors reach
 * the caller only through IDataImportMonitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Monitoring;
using ScrumTable.Common.Security;
using ScrumTable.Common;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.DL.Data.TFS.Services.Reporting;
using ScrumTable.DL.Data.TFS.Services.FileSystem;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling;
using ScrumTable.DL.Data.TFS.Bulk.Properties;

namespace ScrumTable.DL.Data.TFS.Bulk.Services {
    /// <summary>
    /// Initial Load of Project Data with hierarchical Processing of Work Items
    /// </summary>
    internal class InitialDataCacheLoader : DisposeBase {

        #region DataLoadContext
        /// <summary>
        /// Carries one project load from start to import; the Loaded* collections are filled by the
        /// stage callbacks and passed together to CacheProject.ImportData at the end.
        /// </summary>
        internal class DataLoadContext : DisposeBase {
            internal IList<CacheReport> LoadedReports { get; private set; }
            internal IList<CacheIteration> LoadedIterations { get; private set; }
            /// <summary>
            /// Work items from the user story, task and bug stages share this dictionary keyed by
            /// work item id.
            /// </summary>
            internal Dictionary<int, CacheWorkItem> LoadedWorkItems { get; private set; }

            internal CacheProject CacheProject { get; set; }
            internal Project TfsProject { get; set; }
            internal TfsServerWrapper TfsContext { get; set; }
            internal RsContext ReportingContext { get; set; }
            internal FsContext FileSystemContext { get; set; }

            /// <summary>
            /// Derived from CacheProject, so it is only usable once CacheProject has been set.
            /// </summary>
            internal CacheContext CacheContext {
                get { return CacheProject.OwnerContext; }
            }

            internal DataLoadContext() {
                this.LoadedReports = new List<CacheReport>();
                this.LoadedIterations = new List<CacheIteration>();
                this.LoadedWorkItems = new Dictionary<int, CacheWorkItem>();
            }

            /// <summary>
            /// Only the TFS connection is released here; the reporting and file system contexts are
            /// not disposed by the context.
            /// </summary>
            protected override void ReleaseManagedResources() {
                if (TfsContext != null)
                    TfsContext.Dispose();
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Steps of the project progress bar: 1 after the connection, 2 after members, 3 once the
        /// report stage is started, 4 to 7 from the four chain links, and 8 after import.
        /// </summary>
        private const int ProjectLoadPartsTotal = 8;
        /// <summary>
        /// These part names are the keys under which the monitor tracks each sub progress; the
        /// iteration stage uses its own literal name.
        /// </summary>
        private const string ProjectLoadPart = "Project";
        private const string MemberLoadPart = "Members";
        private const string UserStoryLoadPart = "User Stories";
        private const string TaskLoadPart = "Tasks";
        private const string BugLoadPart = "Bugs";
        private const string ReportLoadPart = "Reports";

        private readonly ConnectionInformationManager _connectionCtx;
        private readonly Uri _backEndSystemUri;
        private readonly CacheContext _chache;
        private readonly IDataImportMonitor _importMonitor;
        private readonly WorkItemDataLoader _workItemDataLoader;
        private readonly ReportDataLoader _reportDataLoader;
        #endregion

        #region Member Data Import Handling

        /// <summary>
        /// Closes the member sub progress with the error before rethrowing, so the monitor sees the
        /// failure even though LoadProjectData then aborts the whole load.
        /// </summary>
        private void StartLoadMemberData(DataLoadContext context) {
            try {
                LoadMemberData(context);
            } catch (Exception e) {
                _importMonitor.EndSubProgress(MemberLoadPart, e);
                throw;
            }
        }

        private void LoadMemberData(DataLoadContext context) {
            _importMonitor.StartSubProgress(MemberLoadPart);
            int i = 0;
            foreach (CacheMember m in context.CacheProject.Members) {
                // Asks the open TFS connection for each member's identity image URI, keyed by the
                // member's BackEndId.
                m.PictureUrl = context.TfsContext.GetTeamIdentityImageUri(m.BackEndId);
                // Reports i of Members.Count; with 4 members the monitor sees 1/4 through 4/4.
                _importMonitor.ReportProgress(MemberLoadPart, ++i, context.CacheProject.Members.Count);
            }
            _importMonitor.EndSubProgress(MemberLoadPart, null);
        }
        #endregion

        /// <summary>
        /// Resolves the TFS project by the cache project's Name and builds the reporting context
        /// from the project's reporting portal and the selected connection. The returned context
        /// takes ownership of tfsInstance.
        /// </summary>
        private DataLoadContext CreateDataLoadContext(CacheProject project, TfsServerWrapper tfsInstance) {
            DataLoadContext context = new DataLoadContext {
                TfsContext = tfsInstance,
                FileSystemContext = new FsContext(),
                ReportingContext = new RsContext(project.ReportingPortal, _connectionCtx.Selected),
                CacheProject = project,
                TfsProject = tfsInstance.WorkItems.Projects[project.Name]
            };

            return context;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionCtx">Connection Information Manager</param>
        /// <param name="backEndSystemUri">Back End System Uri</param>
        /// <param name="cache">Cache Context</param>
        /// <param name="importMonitor">Data Import Monitor</param>
        internal InitialDataCacheLoader(ConnectionInformationManager connectionCtx, Uri backEndSystemUri, CacheContext cache, IDataImportMonitor importMonitor) {
            PreCondition.AssertNotNull(importMonitor, "importMonitor");
            PreCondition.AssertNotNull(backEndSystemUri, "backEndSystemUri");
            PreCondition.AssertNotNull(connectionCtx, "connectionCtx");

            _connectionCtx = connectionCtx;
            _backEndSystemUri = backEndSystemUri;
            _chache = cache;
            _importMonitor = importMonitor;
            // Both loaders create cache elements through the same ElementFactory of the cache.
            _workItemDataLoader = new WorkItemDataLoader(_chache.ElementFactory);
            _reportDataLoader = new ReportDataLoader(_chache.ElementFactory);
        }

        /// <summary>
        /// Only the precondition check can throw here; exceptions from the load itself are not
        /// rethrown and reach the caller only through the import monitor.
        /// </summary>
        internal void LoadData(ValueChain<string> projectIdChain) {
            PreCondition.AssertNotNull(projectIdChain, "projectIdChain");
            AsyncCall call = new AsyncCall(() => StartLoadProjectData(projectIdChain));
            call.Execute();
        }

        #region Data Import Handling
        /// <summary>
        /// Opens the project sub progress that either the catch below or cacheImport closes.
        /// </summary>
        private void StartLoadProjectData(ValueChain<string> projectIdChain) {
            _importMonitor.StartSubProgress(ProjectLoadPart);
            try {
                LoadProjectData(projectIdChain);
            } catch(Exception e) {
                _importMonitor.EndSubProgress(ProjectLoadPart, e);
            }
        }
        
        private void LoadProjectData(ValueChain<string> projectIdChain) {
            // The top of the chain selects the project. The connection opened here is owned by the
            // context from now on, until the chain ends in cacheImport.
            DataLoadContext context = InitDataLoadContext(_chache.Projects[projectIdChain.Top]);
            
            // Step 1 of 8: the connection is up and the context exists.
            _importMonitor.ReportProgress(ProjectLoadPart, 1, ProjectLoadPartsTotal);

            // Members load synchronously. A failure releases the context and is rethrown; it ends
            // the project load through the catch in StartLoadProjectData.
            try {
                StartLoadMemberData(context);
            } catch {
                context.Dispose();
                throw;
            }

            // Step 2 of 8: members are loaded.
            _importMonitor.ReportProgress(ProjectLoadPart, 2, ProjectLoadPartsTotal);

            // This is the end of the chain and the only place the project sub progress closes on
            // the asynchronous path. Data is imported only when no stage failed. On error the
            // partly collected lists are dropped. Either way the context and its connection are
            // released.
            Action<Exception> cacheImport = e => {
                if (e == null) { //Das beim letzten Call ausgelöste Callback war erfolgreich -> Import initiieren
                    context.CacheProject.ImportData(context.LoadedIterations, context.LoadedReports, context.LoadedWorkItems);
                    context.CacheContext.CurrentProject = context.CacheProject;
                }
                context.Dispose();
                _importMonitor.ReportProgress(ProjectLoadPart, ProjectLoadPartsTotal, ProjectLoadPartsTotal);
                _importMonitor.EndSubProgress(ProjectLoadPart, e);
            };

            // Each link follows one pattern. On success it starts the next stage and passes it the
            // following link, which that stage invokes when done. On failure it skips its stage
            // and forwards the error directly. Example: if tasks fail, bugLoad gets the error,
            // skips bugs, reports step 7 and calls cacheImport with the error.
            Action<Exception> bugLoad = e => {
                if (e == null) { //Das beim letzten Call ausgelöste Callback war erfolgreich -> Load Method initiieren
                    this.StartLoadBugData(context, cacheImport);
                }
                // The step is reported in both cases, so the bar still advances when stages are
                // skipped after an error.
                _importMonitor.ReportProgress(ProjectLoadPart, ProjectLoadPartsTotal - 1, ProjectLoadPartsTotal);

                if (e != null) { //Das beim letzten Call ausgelöste Callback war Fehlerhaft -> Import des Caches ist nun auch Fehlerhaft..
                    cacheImport(e);
                }
            };

            Action<Exception> taskLoad = e => {
                if (e == null) { //Das beim letzten Call ausgelöste Callback war erfolgreich -> Load Method initiieren
                    this.StartLoadTaskData(context, bugLoad);
                }
                _importMonitor.ReportProgress(ProjectLoadPart, ProjectLoadPartsTotal - 2, ProjectLoadPartsTotal);

                if (e != null) { //Das beim letzten Call ausgelöste Callback war Fehlerhaft -> Import des Caches ist nun auch Fehlerhaft..
                    bugLoad(e);
                }
            };

            Action<Exception> userStoryLoad = e => {
                if (e == null) { //Das beim letzten Call ausgelöste Callback war erfolgreich -> Load Method initiieren
                    this.StartLoadUserStoryData(context, taskLoad);
                }
                _importMonitor.ReportProgress(ProjectLoadPart, ProjectLoadPartsTotal - 3, ProjectLoadPartsTotal);

                if (e != null) { //Das beim letzten Call ausgelöste Callback war Fehlerhaft -> Import des Caches ist nun auch Fehlerhaft..
                    taskLoad(e);
                }
            };

            Action<Exception> iterationLoad = e => {
                if (e == null) { //Das beim letzten Call ausgelöste Callback war erfolgreich -> Load Method initiieren
                    this.StartLoadIterationData(context, userStoryLoad);
                }
                _importMonitor.ReportProgress(ProjectLoadPart, ProjectLoadPartsTotal - 4, ProjectLoadPartsTotal);

                if (e != null) { //Das beim letzten Call ausgelöste Callback war Fehlerhaft -> Import des Caches ist nun auch Fehlerhaft..
                    userStoryLoad(e);
                }
            };

            // Reports are the first asynchronous stage; iterationLoad runs once they finish.
            this.StartLoadReportData(context, iterationLoad);
            // Step 3 of 8, reported after the report stage has been started.
            _importMonitor.ReportProgress(ProjectLoadPart, 3, ProjectLoadPartsTotal);
        }
        #endregion

        #region User Stories Load Handling
        /// <summary>
        /// A synchronous failure, such as the work item query throwing, ends this part's progress
        /// with the error and forwards it to the next link, so the chain still reaches cacheImport.
        /// </summary>
        private void StartLoadUserStoryData(DataLoadContext context, Action<Exception> callback) {
            try {
                LoadUserStoryData(context, callback);
            } catch (Exception e) {
                _importMonitor.EndSubProgress(UserStoryLoadPart, e);
                callback(e);
            }
        }

        private void LoadUserStoryData(DataLoadContext context, Action<Exception> callback) {
            AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>> asyncDataLoader = new AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>>(
                this,
                _importMonitor,
                UserStoryLoadPart,
                result => {
                    // The loader's completion result is cast to DataResult, and its Error (null on
                    // success) decides whether the next link loads or skips.
                    callback(((DataResult)result).Error);
                });

            // Queries tokens only for work items of the type mapped to the user story schema in
            // the current cache schema.
            IDictionary<int, WorkItemDataLoadToken<CacheWorkItem>> reqTable = _workItemDataLoader.QueryWorkItemTokens<CacheWorkItem>(context.TfsContext.WorkItems, context.CacheProject, context.CacheContext.Schema.UserStorySchema.SchemaMappedName);

            asyncDataLoader.LoadAsync(reqTable.Values,
                t => _workItemDataLoader.LoadWorkItemByToken(context.TfsContext.WorkItems, t),
                t => {
                    // Items whose load yielded no result are dropped. Dictionary.Add throws on an
                    // id that is already present, so each id has to come from only one stage.
                    if (t.Result != null)
                        context.LoadedWorkItems.Add(t.Result.Id, t.Result);
                });
        }
        #endregion

        #region Task Load Handling
        /// <summary>
        /// Same pattern as the user story stage, using the task schema's mapped type name.
        /// </summary>
        private void StartLoadTaskData(DataLoadContext context, Action<Exception> callback) {
            try {
                LoadTaskData(context, callback);
            } catch (Exception e) {
                _importMonitor.EndSubProgress(TaskLoadPart, e);
                callback(e);
            }
        }

        private void LoadTaskData(DataLoadContext context, Action<Exception> callback) {
            AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>> asyncDataLoader = new AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>>(
                this,
                _importMonitor,
                TaskLoadPart,
                result => {
                    callback(((DataResult)result).Error);
                });

            IDictionary<int, WorkItemDataLoadToken<CacheWorkItem>> reqTable = _workItemDataLoader.QueryWorkItemTokens<CacheWorkItem>(context.TfsContext.WorkItems, context.CacheProject, context.CacheContext.Schema.TaskSchema.SchemaMappedName);

            asyncDataLoader.LoadAsync(reqTable.Values,
                t => _workItemDataLoader.LoadWorkItemByToken(context.TfsContext.WorkItems, t),
                t => {
                    if (t.Result != null)
                        context.LoadedWorkItems.Add(t.Result.Id, t.Result);
                });
        }
        #endregion

        #region Bug Load Handling
        /// <summary>
        /// Same pattern again for bugs; its callback is cacheImport, so this stage ends the chain.
        /// </summary>
        private void StartLoadBugData(DataLoadContext context, Action<Exception> callback) {
            try {
                LoadBugData(context, callback);
            } catch (Exception e) {
                _importMonitor.EndSubProgress(BugLoadPart, e);
                callback(e);
            }
        }

        private void LoadBugData(DataLoadContext context, Action<Exception> callback) {
            AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>> asyncDataLoader = new AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>>(
                this,
                _importMonitor,
                BugLoadPart,
                result => {
                    callback(((DataResult)result).Error);
                });

            IDictionary<int, WorkItemDataLoadToken<CacheWorkItem>> reqTable = _workItemDataLoader.QueryWorkItemTokens<CacheWorkItem>(context.TfsContext.WorkItems, context.CacheProject, context.CacheContext.Schema.BugSchema.SchemaMappedName);

            asyncDataLoader.LoadAsync(reqTable.Values,
                t => _workItemDataLoader.LoadWorkItemByToken(context.TfsContext.WorkItems, t),
                t => {
                    if (t.Result != null)
                        context.LoadedWorkItems.Add(t.Result.Id, t.Result);
                });
        }
        #endregion

        #region Iteration Data Load Handling
        private void StartLoadIterationData(DataLoadContext context, Action<Exception> callback) {
            try {
                LoadIterationData(context, callback);
            } catch (Exception e) {
                // The iteration part uses a literal name instead of a constant field.
                _importMonitor.EndSubProgress("Iterations", e);
                callback(e);
            }
        }

        private void LoadIterationData(DataLoadContext context, Action<Exception> callback) {
            // The iteration schema decides which loader implementation is used.
            IterationLoaderBase loader = IterationHandlingFactory.CreateIterationLoader(context.CacheContext.Schema.IterationSchema);
            // The callback is handed on unchanged, so the chain continues only when the iteration
            // loader invokes it.
            loader.StartLoadIterationData(this._importMonitor, this._workItemDataLoader, context, callback);
        }
        #endregion

        #region Report Data Load Handling
        private void StartLoadReportData(DataLoadContext context, Action<Exception> callback) {
            try {
                LoadReportData(context, callback);
            } catch (Exception e) {
                _importMonitor.EndSubProgress(ReportLoadPart, e);
                callback(e);
            }
        }

        /// <summary>
        /// Each report listed by the reporting context becomes a token holding the report and its
        /// absolute path. The token's Result is filled by LoadReport, and each non-null result is
        /// collected in LoadedReports.
        /// </summary>
        private void LoadReportData(DataLoadContext context, Action<Exception> callback) {

            AsyncDataLoader<ReportDataLoadToken> asyncDataLoader = new AsyncDataLoader<ReportDataLoadToken>(
                this,
                _importMonitor,
                ReportLoadPart,
                result => {
                    callback(((DataResult)result).Error);
                });

            //load report tokens
            IList<ReportDataLoadToken> reqTable = context.ReportingContext.GetReportList().Convert(r => new ReportDataLoadToken(r, context.ReportingContext.GetAbsolutPathFromReportPath(r.Path)));
            asyncDataLoader.LoadAsync(reqTable,
                t => t.Result = _reportDataLoader.LoadReport(t.Reference, t.FullReportPath, "rs:Command=Render&rs:Format=IMAGE", context.ReportingContext.GetItemParameters(t.Reference)),
                t => {
                    if (t.Result != null)
                        context.LoadedReports.Add(t.Result);
                });
        }
        #endregion

        private DataLoadContext InitDataLoadContext(CacheProject project) {
            // Creates and connects a new TFS connection for this load; it belongs to this method
            // until a context is successfully returned.
            TfsServerWrapper tfsInstance = new TfsConnector(_connectionCtx.Selected, _backEndSystemUri).Connect();

            try {
                // A connection that cannot be confirmed aborts the load with the resource message
                // instead of building a context on it.
                if (!tfsInstance.EnsureConnected())
                    throw new InvalidOperationException(Resources.ExcCacheConnectionUnavailable);

                DataLoadContext context = this.CreateDataLoadContext(project, tfsInstance);
                return context;
            } catch (Exception) {
                // No context owns the connection yet, so it is disposed here before the exception
                // propagates.
                if (tfsInstance != null)
                    tfsInstance.Dispose();
                //Serious problem..
                throw;
            }
        }
    }
}
