/*
 * Saves changed iterations to the project's SharePoint portal, or to a file-system store when the
 * portal is not connected. The outcome is written back for each iteration into
 * changes.IterationsToSync by UniqueId. In SharePoint mode each iteration succeeds or fails on its
 * own. In file-system mode all changed iterations share one result, because they are written in a
 * single SetData call. Write failures are logged and recorded as Failed instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.TFS.Bulk.Properties;
using ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling.Serialization;
using ScrumTable.DL.Data.TFS.Services.FileSystem;
using ScrumTable.DL.Data.TFS.Services.SharePoint;
using ScrumTable.DL.Data.TFS.Services.TeamFoundation;
using Microsoft.TeamFoundation.Client;

namespace ScrumTable.DL.Data.TFS.Bulk.Services.IterationHandling
{
  internal class WssIterationSaver : IterationSaverBase
  {
    internal WssIterationSaver(IterationSchema schema)
      : base(schema)
    {
    }

    internal override void SaveIterationData(TfsServerWrapper tfsContext, CacheDataChanges changes)
    {
      PreCondition.AssertNotNull(tfsContext, "tfsContext");
      PreCondition.AssertNotNull(changes, "changes");

      WssContext sharepointContext;

      // SharePoint connectivity is checked once per call, and the result picks the store for all
      // iterations.
      sharepointContext = new WssContext(changes.Project.ProjectPortal, tfsContext.ConnectionInformation);
      if (sharepointContext.IsConnected)
        StoreIterationsIntoWss(sharepointContext, changes);
      else
        StoreIterationsToFs(new FsContext(), changes);
    }

    private void StoreIterationsToFs(FsContext fileSystemContext, CacheDataChanges changes)
    {
      IterationData data;
      Exception ex = null;

      // Reading and merging the stored data happens outside the try, so failures there reach the
      // caller instead of marking iterations Failed.
      data = StoreIterationsToFsObjects(fileSystemContext, changes);
      try
      {
        fileSystemContext.SetData(changes.Project.OwnerContext.Schema.IterationSchema, data);
      }
      catch (Exception exception)
      {
        ex = exception;
        Logger<WssIterationSaver>.Error(Resources.ExcWssIterSaveFailed, exception);
      }

      // Receives null on success, so every changed iteration gets the same state.
      StoreIterationsToFsCompleted(ex, changes);
    }

    private void StoreIterationsToFsCompleted(Exception e, CacheDataChanges changes)
    {
      foreach (CacheElementListEntryBucket<CacheIteration> iterBucket in changes.ChangedIterations.Values)
      {
        // The IterationsToSync lookup expects every changed iteration's UniqueId to be present. On
        // failure, the shared error is added to each entry before it is marked Failed.
        if (e == null)
          changes.IterationsToSync[iterBucket.Element.UniqueId].State = CacheSavePairState.Successful;
        else
        {
          changes.IterationsToSync[iterBucket.Element.UniqueId].Errors.Add(new CacheSaveError(e));
          changes.IterationsToSync[iterBucket.Element.UniqueId].State = CacheSavePairState.Failed;
        }
      }
    }

    private IterationData StoreIterationsToFsObjects(FsContext fileSystemContext, CacheDataChanges changes)
    {
      IterationData data;
      IDictionary<int, Iteration> fsIters;

      data = GetIterationsFromFs(fileSystemContext, changes.Project.OwnerContext.Schema.IterationSchema);
      // Stored iterations are indexed by IterationId; ToDictionary throws ArgumentException if the
      // stored data holds duplicate ids.
      fsIters = data.Iterations.ToDictionary(it => it.IterationId);

      foreach (CacheElementListEntryBucket<CacheIteration> iterBucket in changes.ChangedIterations.Values)
      {
        // Matching ids are updated in place inside data.Iterations, and others are appended. For
        // example, stored ids 1 and 2 with changed ids 2 and 3 update 2 and add 3.
        if (fsIters.ContainsKey(iterBucket.Element.Id))
        {
          fsIters[iterBucket.Element.Id].IterationId = iterBucket.Element.Id;
          fsIters[iterBucket.Element.Id].IterationPathName = iterBucket.Element.Name;
          fsIters[iterBucket.Element.Id].EndDate = iterBucket.Element.EndDate;
          fsIters[iterBucket.Element.Id].StartDate = iterBucket.Element.StartDate;
        }
        else
        {
          data.Iterations.Add(new Iteration
                                {
                                  IterationId = iterBucket.Element.Id,
                                  IterationPathName = iterBucket.Element.Name,
                                  EndDate = iterBucket.Element.EndDate,
                                  StartDate = iterBucket.Element.StartDate
                                });
        }
      }
      return data;
    }

    private IterationData GetIterationsFromFs(FsContext fileSystemContext, SchemaBase schema)
    {
      // A missing list is replaced by an empty one so the merge can append to it.
      IterationData data = fileSystemContext.GetData<IterationData>(schema);

      if (data.Iterations == null) 
        data.Iterations = new List<Iteration>();
      return data;
    }

    private void StoreIterationsIntoWss(WssContext sharepointContext, CacheDataChanges changes)
    {
      foreach (CacheElementListEntryBucket<CacheIteration> iterBucket in changes.ChangedIterations.Values)
      {
        // A failed iteration is marked Failed without an error entry; the exception is only
        // logged.
        if (TryStoreIteration(sharepointContext, iterBucket))
          changes.IterationsToSync[iterBucket.Element.UniqueId].State = CacheSavePairState.Successful;
        else
          changes.IterationsToSync[iterBucket.Element.UniqueId].State = CacheSavePairState.Failed;
      }
    }

    private bool TryStoreIteration(WssContext sharepointContext, CacheElementListEntryBucket<CacheIteration> iterBucket)
    {
      try
      {
        // Fetches the SharePoint iteration by id, creating it with the name if it is absent. Only
        // the start and end dates are then updated.
        WssIteration wssIteration = sharepointContext.GetIterationOrCreate(iterBucket.Element.Id, iterBucket.Element.Name);
        wssIteration.EndDate = iterBucket.Element.EndDate;
        wssIteration.StartDate = iterBucket.Element.StartDate;
        sharepointContext.UpdateIteration(wssIteration);
        return true;
      }
      catch (Exception exception)
      {
        // The message uses an empty name and id -1 when Element is null.
        Logger<DataSaveProcess>.Error(string.Format(Resources.ExcDataSaveProcIterSaveFailed, iterBucket.Element != null ? iterBucket.Element.Name : string.Empty, iterBucket.Element != null ? iterBucket.Element.Id : -1), exception);
        return false;
      }
    }
  }
}
