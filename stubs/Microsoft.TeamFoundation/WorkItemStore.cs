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
        }

        private readonly IDictionary<int, StoredWorkItem> _items = new SortedDictionary<int, StoredWorkItem>();
        private int _lastId;
        private int _lastFileId;

        internal WorkItemStore(TfsServer server)
        {
            Server = server;
            Projects = new ProjectCollection();
        }

        internal TfsServer Server { get; private set; }

        public ProjectCollection Projects { get; private set; }

        public Project AddProject(string name)
        {
            var project = new Project(this, Projects.Count + 1, name);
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
            int id = workItem.IsNew ? ++_lastId : workItem.Id;
            values[CoreField.Id] = id;
            values[CoreField.Rev] = workItem.Rev + 1;
            Node iteration = workItem.Project.AllIterations.FirstOrDefault(n => n.Path == (string)values[CoreField.IterationPath]);
            values[CoreField.IterationId] = iteration == null ? (object)null : iteration.Id;
            var attachments = new List<Attachment>();
            foreach (Attachment attachment in workItem.Attachments)
            {
                if (attachment.Uri == null) StoreFile(attachment);
                attachments.Add(attachment);
            }
            _items[id] = new StoredWorkItem { Type = workItem.Type, Values = values, Attachments = attachments };
            workItem.Stored(values);
        }

        private void StoreFile(Attachment attachment)
        {
            int fileId = ++_lastFileId;
            string folder = Path.Combine(Server.AttachmentFolder, fileId.ToString());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, attachment.Name);
            File.Copy(attachment.LocalPath, path);
            attachment.LastWriteTime = DateTime.Now;
            attachment.Uri = new Uri(new Uri(path).AbsoluteUri + "?FileID=" + fileId + "&FileName=" + Uri.EscapeDataString(attachment.Name));
        }

        private static WorkItem Open(StoredWorkItem stored)
        {
            var workItem = new WorkItem(stored.Type);
            workItem.Stored(stored.Values);
            foreach (Attachment attachment in stored.Attachments) workItem.Attachments.Add(attachment);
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
