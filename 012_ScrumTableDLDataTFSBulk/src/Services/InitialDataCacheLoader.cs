/*
 * Loads one project's data into the cache on a background call. It opens and checks a TFS
 * connection and fills member picture URLs from SharePoint. It then chains reports, iterations,
 * user stories, tasks and bugs through continuation callbacks, and collects their results in a
 * shared DataLoadContext before importing them into the cache project in one call. Each
 * continuation receives its stage's error or null. A non-null error skips the remaining loads and
 * is passed down the chain to the final step, which imports only when no error arrived. The
 * project part's progress is reported as steps out of 8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Monitoring;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.TFS.Bulk.Properties;
using ScrumTable.DL.Data.TFS.Services.Common;
using ScrumTable.DL.Data.TFS.Services.FileSystem;
using ScrumTable.DL.Data.TFS.Services.Reporting;
using ScrumTable.DL.Data.TFS.Services.SharePoint;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;
using ReportService = ScrumTable.DL.Data.TFS.Services.Reporting.ReportService;

namespace ScrumTable.DL.Data.TFS.Bulk.Services
{
  internal class InitialDataCacheLoader : DisposeBase
  {
    private const int ProjectLoadPartsTotal = 8;
    private const string ProjectLoadPart = "Project";
    private const string MemberLoadPart = "Members";
    private const string UserStoryLoadPart = "User Stories";
    private const string TaskLoadPart = "Tasks";
    private const string BugLoadPart = "Bugs";
    private const string ReportLoadPart = "Reports";
    
    private readonly ConnectionInformationManager _connectionCtx;
    private readonly Uri _backEndSystemUri;    
    /// <summary>
    /// Target cache: Projects supplies the project by id, and ElementFactory is used by both
    /// element loaders.
    /// </summary>
    private readonly CacheContext _chache;
    private readonly IDataImportMonitor _importMonitor;
    /// <summary>
    /// Shared by the user story, task and bug loads and passed to the iteration loader, so all work
    /// item queries go through one instance.
    /// </summary>
    private readonly WorkItemDataLoader _workItemDataLoader;
    private readonly ReportDataLoader _reportDataLoader;


    /// <summary>
    /// The cache is not checked here, but it must not be null because its ElementFactory is read
    /// below.
    /// </summary>
    internal InitialDataCacheLoader(ConnectionInformationManager connectionCtx, Uri backEndSystemUri, CacheContext cache, IDataImportMonitor importMonitor)
    {
      PreCondition.AssertNotNull(importMonitor, "importMonitor");
      PreCondition.AssertNotNull(backEndSystemUri, "backEndSystemUri");
      PreCondition.AssertNotNull(connectionCtx, "connectionCtx");

      _connectionCtx = connectionCtx;
      _backEndSystemUri = backEndSystemUri;
      _chache = cache;
      _importMonitor = importMonitor;

      _workItemDataLoader = new WorkItemDataLoader(_chache.ElementFactory);
      _reportDataLoader = new ReportDataLoader(_chache.ElementFactory);
    }

    /// <summary>
    /// Returns at once, because the work runs on an AsyncCall. Completion and errors are visible
    /// only through the import monitor, and projectIdChain.Top selects the project.
    /// </summary>
    internal void LoadData(ValueChain<string> projectIdChain)
    {
      PreCondition.AssertNotNull(projectIdChain, "projectIdChain");

      new AsyncCall(() => { StartLoadProjectData(projectIdChain); }).Execute();
    }

    /// <summary>
    /// Catches exceptions thrown synchronously before the callback chain takes over, such as a
    /// failed connection or member load, and ends the Project part with that error.
    /// </summary>
    private void StartLoadProjectData(ValueChain<string> projectIdChain)
    {
      _importMonitor.StartSubProgress(ProjectLoadPart);
      try
      {
        LoadProjectData(projectIdChain);
      }
      catch (Exception e)
      {
        _importMonitor.EndSubProgress(ProjectLoadPart, e);
      }
    }


    private void LoadProjectData(ValueChain<string> projectIdChain)
    {
      // Opens and verifies the TFS connection and builds the per-project contexts before any
      // progress is reported.
      DataLoadContext context = InitDataLoadContext(_chache.Projects[projectIdChain.Top]);

      _importMonitor.ReportProgress(ProjectLoadPart, 1, 8);
      // Members load synchronously. A failure ends the Members part and rethrows, so
      // StartLoadProjectData also ends the Project part.
      StartLoadMemberData(context);

      _importMonitor.ReportProgress(ProjectLoadPart, 2, 8);

      // The continuations are defined in reverse order because each one calls the next. On success
      // the trace is: reports done → iterationLoad(null) → iterations done → userStoryLoad(null) →
      // … → bugs done → cacheImport(null). If reports fail with e, the chain reports 4, 5, 6 and 7
      // of 8, then cacheImport(e) reports 8/8 and ends the part with e.
      Action<Exception> cacheImport = null;
      cacheImport = e =>
        {
          // Nothing collected is imported unless every stage succeeded; the error or null still
          // ends the Project part.
          if (e == null) 
            context.CacheProject.ImportData(context.LoadedIterations, context.LoadedReports, context.LoadedWorkItems);
          _importMonitor.ReportProgress(ProjectLoadPart, 8, 8);
          _importMonitor.EndSubProgress(ProjectLoadPart, e);
        };

      Action<Exception> bugLoad = e =>
        {
          // On success this starts the next stage and returns. The progress step is reported when
          // the stage has started, not when it has finished. On error the error skips the stage
          // and goes straight to the next continuation.
          if (e == null)
            StartLoadBugData(context, cacheImport);
          _importMonitor.ReportProgress(ProjectLoadPart, 7, 8);
          if (e != null) cacheImport(e);
        };

      Action<Exception> taskLoad = e =>
        {
          if (e == null)
            StartLoadTaskData(context, bugLoad);
          _importMonitor.ReportProgress(ProjectLoadPart, 6, 8);
          if (e != null) bugLoad(e);
        };

      Action<Exception> userStoryLoad = e =>
        {
          if (e == null)
            StartLoadUserStoryData(context, taskLoad);
          _importMonitor.ReportProgress(ProjectLoadPart, 5, 8);
          if (e != null) taskLoad(e);
        };

      Action<Exception> iterationLoad = e =>
        {
          if (e == null)
            StartLoadIterationData(context, userStoryLoad);
          _importMonitor.ReportProgress(ProjectLoadPart, 4, 8);
          if (e != null) userStoryLoad(e);
        };

      // Reports are first in the chain, and 3/8 is reported once their asynchronous load has been
      // started.
      StartLoadReportData(context, iterationLoad);
      _importMonitor.ReportProgress(ProjectLoadPart, 3, 8);
    }

    /// <summary>
    /// A synchronous failure while querying or starting a stage ends that stage's part and hands
    /// the error to the continuation, so the chain still reaches its final step. The other
    /// StartLoad methods follow the same pattern.
    /// </summary>
    private void StartLoadUserStoryData(DataLoadContext context, Action<Exception> callback)
    {
      try
      {
        LoadUserStoryData(context, callback);
      }
      catch (Exception e)
      {
        _importMonitor.EndSubProgress(UserStoryLoadPart, e);
        callback(e);
      }
    }

    private void LoadUserStoryData(DataLoadContext context, Action<Exception> callback)
    {
      AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>> loader;

      // When all tokens are done, the loader's result is cast to DataResult and its Error (null on
      // success) is forwarded to the continuation. The part name is the key the monitor tracks.
      loader = new AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>>(
        this,
        _importMonitor,
        UserStoryLoadPart,
        result => callback(((DataResult)result).Error));

      IDictionary<int, WorkItemDataLoadToken<CacheWorkItem>> tokens;

      // Queries tokens for work items whose type is the user story schema's mapped name, keyed by
      // int; only the token values are loaded.
      tokens = _workItemDataLoader.QueryWorkItemTokens<CacheWorkItem>(context.TfsContext.WorkItems, context.CacheProject, context.CacheContext.Schema.UserStorySchema.SchemaMappedName);

      // Each token is loaded on its own, and non-null results are added to the shared
      // LoadedWorkItems by Id. Dictionary.Add throws ArgumentException if that Id was already
      // added by another stage.
      loader.LoadAsync(tokens.Values, t => _workItemDataLoader.LoadWorkItemByToken(context.TfsContext.WorkItems, t), t =>
        {
          if (t.Result != null) 
            context.LoadedWorkItems.Add(t.Result.Id, t.Result);
        });
    }

    private void StartLoadTaskData(DataLoadContext context, Action<Exception> callback)
    {
      try
      {
        LoadTaskData(context, callback);
      }
      catch (Exception e)
      {
        _importMonitor.EndSubProgress(TaskLoadPart, e);
        callback(e);
      }
    }

    private void LoadTaskData(DataLoadContext context, Action<Exception> callback)
    {
      AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>> loader;

      loader = new AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>>(
        this,
        _importMonitor,
        TaskLoadPart,
        result => callback(((DataResult)result).Error));

      IDictionary<int, WorkItemDataLoadToken<CacheWorkItem>> tokens;
      // Same steps as user stories but with the task schema's mapped name, filling the same
      // dictionary.
      tokens = _workItemDataLoader.QueryWorkItemTokens<CacheWorkItem>(context.TfsContext.WorkItems, context.CacheProject, context.CacheContext.Schema.TaskSchema.SchemaMappedName);

      loader.LoadAsync(tokens.Values, t => _workItemDataLoader.LoadWorkItemByToken(context.TfsContext.WorkItems, t), t =>
      {
        if (t.Result != null)
          context.LoadedWorkItems.Add(t.Result.Id, t.Result);
      });
    }

    private void StartLoadBugData(DataLoadContext context, Action<Exception> callback)
    {
      try
      {
        LoadBugData(context, callback);
      }
      catch (Exception e)
      {
        _importMonitor.EndSubProgress(BugLoadPart, e);
        callback(e);
      }
    }

    private void LoadBugData(DataLoadContext context, Action<Exception> callback)
    {
      AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>> loader;

      loader = new AsyncDataLoader<WorkItemDataLoadToken<CacheWorkItem>>(
        this,
        _importMonitor,
        BugLoadPart,
        result => callback(((DataResult)result).Error));

      IDictionary<int, WorkItemDataLoadToken<CacheWorkItem>> tokens;

      // Same steps with the bug schema's mapped name; this is the last work item stage before the
      // import.
      tokens = _workItemDataLoader.QueryWorkItemTokens<CacheWorkItem>(context.TfsContext.WorkItems, context.CacheProject, context.CacheContext.Schema.BugSchema.SchemaMappedName);

      loader.LoadAsync(tokens.Values, t =>  _workItemDataLoader.LoadWorkItemByToken(context.TfsContext.WorkItems, t), t =>
      {
        if (t.Result != null)
          context.LoadedWorkItems.Add(t.Result.Id, t.Result);
      });
    }

    private void StartLoadIterationData(DataLoadContext context, Action<Exception> callback)
    {
      try
      {
        LoadIterationData(context, callback);
      }
      catch (Exception e)
      {
        // This stage's part name is a literal rather than one of the constants.
        _importMonitor.EndSubProgress("Iterations", e);
        callback(e);
      }
    }

    private void LoadIterationData(DataLoadContext context, Action<Exception> callback)
    {
      IterationHandling.IterationLoaderBase loader;

      // The iteration schema picks the loader implementation, and that loader invokes callback
      // when it finishes.
      loader = IterationHandling.IterationHandlingFactory.CreateIterationLoader(context.CacheContext.Schema.IterationSchema);
      loader.StartLoadIterationData(_importMonitor, _workItemDataLoader, context, callback);
    }

    private void StartLoadReportData(DataLoadContext context, Action<Exception> callback)
    {
      try
      {
        LoadReportData(context, callback);
      }
      catch (Exception e)
      {
        _importMonitor.EndSubProgress(ReportLoadPart, e);
        callback(e);
      }
    }

    private void LoadReportData(DataLoadContext context, Action<Exception> callback)
    {
      AsyncDataLoader<ReportDataLoadToken> loader;

      loader = new AsyncDataLoader<ReportDataLoadToken>(
          this,
          _importMonitor,
          ReportLoadPart,
          result => callback(((DataResult)result).Error));

      IList<ReportDataLoadToken> tokens;

      // Each catalog item from the reporting service becomes a token that holds the item and its
      // absolute path resolved by the reporting context.
      tokens = context.ReportingContext.GetReportList().Convert<ReportDataLoadToken, ReportService.CatalogItem>(rawReport => new ReportDataLoadToken(rawReport, context.ReportingContext.GetAbsolutPathFromReportPath(rawReport.Path)));
      // Each report is rendered with the fixed command string and the item's own parameters, and
      // the result is stored on the token. Only non-null results are collected.
      loader.LoadAsync(tokens, t => t.Result = _reportDataLoader.LoadReport(t.Reference, t.FullReportPath, "rs:Command=Render&rs:Format=IMAGE", context.ReportingContext.GetItemParameters(t.Reference)), t =>
      {
        if (t.Result != null) 
          context.LoadedReports.Add(t.Result);
      });
    }

    /// <summary>
    /// Connects with the selected connection info. If the connection is not confirmed or building
    /// the context throws, the server wrapper is disposed before rethrowing, so ownership passes to
    /// the DataLoadContext only on a successful return.
    /// </summary>
    private DataLoadContext InitDataLoadContext(CacheProject project)
    {
      TfsConnector connector;
      TfsServerWrapper tfsInstance;

      connector = new TfsConnector(_connectionCtx.Selected, _backEndSystemUri);
      tfsInstance = connector.Connect();

      try
      {
        if (!tfsInstance.EnsureConnected())
          throw new InvalidOperationException(Resources.ExcCacheConnectionUnavailable);
        return CreateDataLoadContext(project, tfsInstance);
      }
      catch (Exception)
      {
        if (tfsInstance != null) tfsInstance.Dispose();
        throw;
      }
    }

    private void StartLoadMemberData(DataLoadContext context)
    {
      try
      {
        LoadMemberData(context);
      }
      catch (Exception ex)
      {
        _importMonitor.EndSubProgress(MemberLoadPart, ex);
        throw;
      }
    }

    /// <summary>
    /// Looks up each member by account name and domain and reports progress as i of Count. With no
    /// members, only start and end are reported.
    /// </summary>
    private void LoadMemberData(DataLoadContext context)
    {
      _importMonitor.StartSubProgress(MemberLoadPart);
      int i = 0;
      foreach (CacheMember member in context.CacheProject.Members)
      {
        member.PictureUrl = context.SharepointContext.GetUserOrDefault(member.AccountName, member.Domain).PictureUrl;
        _importMonitor.ReportProgress(MemberLoadPart, ++i, context.CacheProject.Members.Count);
      }
      _importMonitor.EndSubProgress(MemberLoadPart, null);
    }

    /// <summary>
    /// The reporting and SharePoint contexts use the project's portal addresses with the selected
    /// connection, and the TFS project is found by the cache project's name.
    /// </summary>
    private DataLoadContext CreateDataLoadContext(CacheProject project, TfsServerWrapper tfsInstance)
    {
      return new DataLoadContext
      {
        TfsContext = tfsInstance,
        FileSystemContext = new FsContext(),
        ReportingContext = new RsContext(project.ReportingPortal, _connectionCtx.Selected),
        SharepointContext = new WssContext(project.ProjectPortal, _connectionCtx.Selected),
        CacheProject = project,
        TfsProject = tfsInstance.WorkItems.Projects[project.Name]
      };
    }

    /// <summary>
    /// Per-load state shared by all stage continuations: the collections filled as stages finish,
    /// plus the back-end contexts. Disposing it releases only the TFS connection.
    /// </summary>
    internal class DataLoadContext : DisposeBase
    {
      internal IList<CacheReport> LoadedReports { get; private set; }
      internal IList<CacheIteration> LoadedIterations { get; private set; }
      internal Dictionary<int, CacheWorkItem> LoadedWorkItems { get; private set; }

      internal CacheProject CacheProject { get; set; }

      internal Microsoft.TeamFoundation.WorkItemTracking.Client.Project TfsProject { get; set; }
      internal TfsServerWrapper TfsContext { get; set; }
      internal RsContext ReportingContext { get; set; }
      internal FsContext FileSystemContext { get; set; }
      internal WssContext SharepointContext { get; set; }

      internal CacheContext CacheContext
      {
        // Derived from the project, so CacheProject must be set before this is read.
        get { return CacheProject.OwnerContext; }
      }

      internal DataLoadContext()
      {
        LoadedReports = new List<CacheReport>();
        LoadedIterations = new List<CacheIteration>();
        LoadedWorkItems = new Dictionary<int, CacheWorkItem>();
      }

      protected override void ReleaseManagedResources()
      {
        if (TfsContext != null) TfsContext.Dispose();
      }
    }
  }
}
