// Stand-in for the work item store of the Team Foundation Server client library: keeps the saved
// work items of the in-memory TfsServer, answers WIQL queries and saves batches of work items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemCollection : IEnumerable
    {
        private readonly IList<WorkItem> _items;

        internal WorkItemCollection(IList<WorkItem> items) { _items = items; }

        public int Count { get { return _items.Count; } }

        public WorkItem this[int index] { get { return _items[index]; } }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class WorkItemStore
    {
        private class StoredWorkItem
        {
            internal WorkItemType Type;
            internal IDictionary<string, object> Values;
            internal IList<Attachment> Attachments;
            internal IList<WorkItemLink> Links;
        }

        private readonly IDictionary<int, StoredWorkItem> _items = new SortedDictionary<int, StoredWorkItem>();
        private int _lastId;
        private int _lastFileId;

        internal WorkItemStore(TfsServer server)
        {
            Server = server;
            Projects = new ProjectCollection();
            WorkItemLinkTypes = new WorkItemLinkTypeCollection();
        }

        internal TfsServer Server { get; private set; }

        public ProjectCollection Projects { get; private set; }

        public WorkItemLinkTypeCollection WorkItemLinkTypes { get; private set; }

        /// <summary>
        /// The real store has no such method, because projects come from the server. Here a project
        /// exists only in memory and takes its id from Server.NextNodeId.
        /// </summary>
        public Project AddProject(string name)
        {
            var project = new Project(this, Server.NextNodeId(), name);
            Projects.Add(project);
            return project;
        }

        public WorkItem GetWorkItem(int id)
        {
            lock (_items)
            {
                StoredWorkItem stored;
                if (!_items.TryGetValue(id, out stored)) throw new DeniedOrNotExistException("TF26201: This work item does not exist: " + id + ".");
                return Open(stored);
            }
        }

        public WorkItemCollection Query(string wiql)
        {
            return Query(wiql, null);
        }

        /// <summary>Runs a WIQL query ("select ... from WorkItems where ..."); @name values come from the parameters.</summary>
        public WorkItemCollection Query(string wiql, IDictionary parameters)
        {
            Func<Func<string, object>, bool> condition = Wiql.Parse(wiql, parameters);
            lock (_items)
            {
                return new WorkItemCollection(_items.Values
                    .Where(stored => condition(field => { object value; return stored.Values.TryGetValue(field, out value) ? value : null; }))
                    .Select(Open).ToList());
            }
        }

        /// <summary>Saves the work items that are valid; each other one comes back with the reason.</summary>
        public BatchSaveError[] BatchSave(WorkItem[] workItems, SaveFlags saveFlags)
        {
            // saveFlags is ignored here, so MergeLinks and MergeAll change nothing. The real store
            // uses them to merge a work item's links or fields with the stored revision.
            var errors = new List<BatchSaveError>();
            lock (_items)
            {
                foreach (WorkItem workItem in workItems)
                {
                    ArrayList invalid = workItem.Validate();
                    if (invalid.Count > 0)
                    {
                        errors.Add(new BatchSaveError(workItem, new ValidationException("TF237124: Work Item is not ready to save. Invalid field: " + ((Field)invalid[0]).ReferenceName)));
                        continue;
                    }
                    WorkItemLink badLink = workItem.WorkItemLinks.Cast<WorkItemLink>().FirstOrDefault(link => !_items.ContainsKey(link.TargetId));
                    if (badLink != null)
                    {
                        errors.Add(new BatchSaveError(workItem, new ValidationException("TF201036: The link target " + badLink.TargetId + " does not exist.")));
                        continue;
                    }
                    if (workItem.WorkItemLinks.Cast<WorkItemLink>().Count(link => !link.LinkTypeEnd.IsForwardLink) > 1)
                    {
                        errors.Add(new BatchSaveError(workItem, new ValidationException("TF201036: A work item can have only one parent.")));
                        continue;
                    }
                    Store(workItem);
                }
            }
            return errors.ToArray();
        }

        public IEnumerable<WorkItemOperationError> DestroyWorkItems(IEnumerable<int> ids)
        {
            var errors = new List<WorkItemOperationError>();
            lock (_items)
            {
                foreach (int id in ids)
                {
                    if (!_items.Remove(id)) errors.Add(new WorkItemOperationError(id, new DeniedOrNotExistException("TF26201: This work item does not exist: " + id + ".")));
                }
            }
            return errors;
        }

        private void Store(WorkItem workItem)
        {
            IDictionary<string, object> values = workItem.Values();
            // No revision check is made. A copy opened before a later save, including the revision
            // that a link change adds through UpdateTarget, overwrites the stored item and gets
            // Rev one above its own. The real server refuses a save from a stale revision.
            int id = workItem.IsNew ? ++_lastId : workItem.Id;
            values[CoreField.Id] = id;
            values[CoreField.Rev] = workItem.Rev + 1;
            Node iteration = workItem.Project.AllIterations.FirstOrDefault(n => n.Path == (string)values[CoreField.IterationPath]);
            values[CoreField.IterationId] = (iteration == null) ? workItem.Project.Id : iteration.Id;
            values[CoreField.ChangedDate] = DateTime.Now;
            var attachments = new List<Attachment>();
            foreach (Attachment attachment in workItem.Attachments)
            {
                if (attachment.Uri == null) StoreFile(attachment);
                attachments.Add(attachment);
            }
            IList<WorkItemLink> links = workItem.WorkItemLinks.ToList();
            StoredWorkItem old;
            IList<WorkItemLink> oldLinks = _items.TryGetValue(id, out old) ? old.Links : new List<WorkItemLink>();
            foreach (WorkItemLink removed in oldLinks.Where(l => !links.Any(l.Matches)))
            {
                UpdateTarget(removed.TargetId, stored => stored.Links = stored.Links.Where(l => !l.Matches(new WorkItemLink(removed.LinkTypeEnd.OppositeEnd, id))).ToList());
            }
            foreach (WorkItemLink added in links.Where(l => !oldLinks.Any(l.Matches)))
            {
                UpdateTarget(added.TargetId, stored => stored.Links = stored.Links.Concat(new[] { new WorkItemLink(added.LinkTypeEnd.OppositeEnd, id) }).ToList());
            }
            _items[id] = new StoredWorkItem { Type = workItem.Type, Values = values, Attachments = attachments, Links = links };
            workItem.Stored(values);
        }

        /// <summary>Changes the links of a saved work item as the server does: with a new revision.</summary>
        private void UpdateTarget(int id, Action<StoredWorkItem> update)
        {
            StoredWorkItem target = _items[id];
            update(target);
            target.Values = new Dictionary<string, object>(target.Values);
            target.Values[CoreField.Rev] = (int)target.Values[CoreField.Rev] + 1;
            target.Values[CoreField.ChangedDate] = DateTime.Now;
        }

        private void StoreFile(Attachment attachment)
        {
            int fileId = ++_lastFileId;
            string folder = Path.Combine(Server.AttachmentFolder, fileId.ToString());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, attachment.Name);
            File.Copy(attachment.LocalPath, path);
            attachment.LastWriteTime = DateTime.Now;
            attachment.Uri = new Uri(Server.Uri.ToString().TrimEnd('/') + "/WorkItemTracking/v1.0/AttachFileHandler.ashx?FileID=" + fileId + "&FileName=" + Uri.EscapeDataString(attachment.Name));
        }

        private static WorkItem Open(StoredWorkItem stored)
        {
            var workItem = new WorkItem(stored.Type);
            workItem.Stored(stored.Values);
            foreach (Attachment attachment in stored.Attachments) workItem.Attachments.Add(attachment);
            foreach (WorkItemLink link in stored.Links) workItem.WorkItemLinks.Add(link);
            return workItem;
        }
    }

    public class WorkItemOperationError
    {
        internal WorkItemOperationError(int id, Exception exception)
        {
            Id = id;
            Exception = exception;
        }

        public int Id { get; private set; }

        public Exception Exception { get; private set; }
    }

    public class DeniedOrNotExistException : Exception
    {
        public DeniedOrNotExistException(string message) : base(message) { }
    }
}
