// Stand-in for the work item, field and attachment classes of the Team Foundation Server client
// library. A work item holds its field values; saving it through WorkItemStore.BatchSave checks
// every field and the state transition, then stores a copy on the in-memory TfsServer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    internal static class CoreField
    {
        internal const string Id = "System.Id";
        internal const string Rev = "System.Rev";
        internal const string State = "System.State";
        internal const string WorkItemType = "System.WorkItemType";
        internal const string TeamProject = "System.TeamProject";
        internal const string IterationPath = "System.IterationPath";
        internal const string IterationId = "System.IterationId";
        internal const string History = "System.History";
        internal const string ChangedDate = "System.ChangedDate";
    }

    public class Field
    {
        private object _value;

        internal Field(WorkItem workItem, FieldDefinition definition, object value)
        {
            WorkItem = workItem;
            FieldDefinition = definition;
            _value = OriginalValue = value;
        }

        public WorkItem WorkItem { get; private set; }

        public FieldDefinition FieldDefinition { get; private set; }

        public string Name { get { return FieldDefinition.Name; } }

        public string ReferenceName { get { return FieldDefinition.ReferenceName; } }

        public AllowedValuesCollection AllowedValues { get { return FieldDefinition.AllowedValues; } }

        public bool IsEditable { get { return FieldDefinition.IsEditable; } }

        public object OriginalValue { get; internal set; }

        public object Value
        {
            get { return _value; }
            set
            {
                if (!IsEditable) throw new InvalidOperationException("TF26194: The value for field '" + Name + "' cannot be changed.");
                _value = FieldDefinition.Convert(value);
            }
        }

        public bool IsDirty { get { return !Equals(_value, OriginalValue); } }

        /// <summary>
        /// Only three rules are checked in this stub: a required field must not be empty, a value
        /// must be on the allowed list, and a state change needs a matching transition. The real
        /// field applies every rule of the type definition, such as formats, lengths and paths, so
        /// it can report the other FieldStatus values; this one never does.
        /// </summary>
        public FieldStatus Status
        {
            get
            {
                string text = _value == null ? null : Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
                if (FieldDefinition.IsRequired && string.IsNullOrEmpty(text)) return FieldStatus.InvalidEmpty;
                if (!string.IsNullOrEmpty(text) && AllowedValues.Count > 0 && !AllowedValues.Contains(text)) return FieldStatus.InvalidListValue;
                if (ReferenceName == CoreField.State && !WorkItem.Type.CanMove((string)OriginalValue, text)) return FieldStatus.InvalidListValue;
                return FieldStatus.Valid;
            }
        }

        public bool IsValid { get { return Status == FieldStatus.Valid; } }

        internal void SetStored(object value) { _value = OriginalValue = value; }

        internal void SetComputed(object value) { _value = value; }
    }

    public class FieldCollection : IEnumerable
    {
        private readonly IList<Field> _fields;

        internal FieldCollection(IList<Field> fields) { _fields = fields; }

        public int Count { get { return _fields.Count; } }

        public Field this[string name]
        {
            get
            {
                Field field = Find(name);
                if (field == null) throw new FieldDefinitionNotExistException("TF26027: A field definition " + name + " in the work item type definition does not exist.");
                return field;
            }
        }

        public bool Contains(string name) { return Find(name) != null; }

        public IEnumerator GetEnumerator() { return _fields.GetEnumerator(); }

        private Field Find(string name)
        {
            return _fields.FirstOrDefault(f => string.Equals(f.ReferenceName, name, StringComparison.OrdinalIgnoreCase))
                ?? _fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Attachment
    {
        public Attachment(string path) : this(path, null) { }

        public Attachment(string path, string comment)
        {
            LocalPath = path;
            Comment = comment;
            Name = System.IO.Path.GetFileName(path);
            LastWriteTime = File.Exists(path) ? File.GetLastWriteTime(path) : DateTime.Now;
        }

        public string Name { get; private set; }

        public string Comment { get; set; }

        public DateTime LastWriteTime { get; internal set; }

        /// <summary>Where the server keeps the saved file; null until the work item is saved.</summary>
        public Uri Uri { get; internal set; }

        internal string LocalPath { get; private set; }
    }

    public class AttachmentCollection : IEnumerable
    {
        private readonly List<Attachment> _attachments = new List<Attachment>();

        public int Count { get { return _attachments.Count; } }

        public Attachment this[int index] { get { return _attachments[index]; } }

        public int Add(Attachment attachment)
        {
            _attachments.Add(attachment);
            return _attachments.Count - 1;
        }

        public void RemoveAt(int index) { _attachments.RemoveAt(index); }

        public void Remove(Attachment attachment) { _attachments.Remove(attachment); }

        public IEnumerator GetEnumerator() { return _attachments.GetEnumerator(); }
    }

    public class WorkItem
    {
        private readonly List<Field> _fields = new List<Field>();

        public WorkItem(WorkItemType type)
        {
            Type = type;
            foreach (FieldDefinition definition in type.FieldDefinitions)
            {
                _fields.Add(new Field(this, definition, null));
            }
            Fields = new FieldCollection(_fields);
            Attachments = new AttachmentCollection();
            WorkItemLinks = new WorkItemLinkCollection();
            foreach (Field field in _fields)
            {
                if (field.FieldDefinition.DefaultValue != null) field.SetStored(field.FieldDefinition.Convert(field.FieldDefinition.DefaultValue));
            }
            Fields[CoreField.WorkItemType].SetStored(type.Name);
            Fields[CoreField.TeamProject].SetStored(type.Project.Name);
            Fields[CoreField.IterationPath].SetStored(type.Project.Name);
            Fields[CoreField.State].SetStored(type.InitialStates.FirstOrDefault());
            Fields[CoreField.State].OriginalValue = null;
        }

        public WorkItemType Type { get; private set; }

        public Project Project { get { return Type.Project; } }

        public WorkItemStore Store { get { return Type.Project.Store; } }

        public FieldCollection Fields { get; private set; }

        public AttachmentCollection Attachments { get; private set; }

        public WorkItemLinkCollection WorkItemLinks { get; private set; }

        public int Id
        {
            get { return (int?)Fields[CoreField.Id].Value ?? 0; }
        }

        public int Rev
        {
            get { return (int?)Fields[CoreField.Rev].Value ?? 0; }
        }

        public int Revision { get { return Rev; } }

        public DateTime ChangedDate
        {
            get { return (DateTime?)Fields[CoreField.ChangedDate].Value ?? DateTime.MinValue; }
        }

        /// <summary>The comment the next save adds to the work item's history.</summary>
        public string History
        {
            get { return (string)Fields[CoreField.History].Value; }
            set { Fields[CoreField.History].Value = value; }
        }

        /// <summary>The id of the iteration node; the project's id stands for the project's root iteration.</summary>
        public int IterationId
        {
            get { return (int?)Fields[CoreField.IterationId].Value ?? Project.Id; }
            set
            {
                Node node = Project.AllIterations.FirstOrDefault(n => n.Id == value);
                if (node == null && value != Project.Id) throw new ArgumentException("TF26070: The iteration " + value + " does not exist in " + Project.Name + ".", "value");
                Fields[CoreField.IterationPath].Value = (node == null) ? Project.Name : node.Path;
                Fields[CoreField.IterationId].SetComputed(value);
            }
        }

        /// <summary>Opens the work item for editing; the work items of this stand-in are always open.</summary>
        public void PartialOpen()
        {
        }

        public bool IsNew { get { return Id == 0; } }

        public bool IsDirty { get { return IsNew || _fields.Any(f => f.IsDirty); } }

        public string State
        {
            get { return (string)Fields[CoreField.State].Value; }
            set { Fields[CoreField.State].Value = value; }
        }

        public string Title
        {
            get { return (string)Fields["System.Title"].Value; }
            set { Fields["System.Title"].Value = value; }
        }

        public string IterationPath
        {
            get { return (string)Fields[CoreField.IterationPath].Value; }
            set { Fields[CoreField.IterationPath].Value = value; }
        }

        /// <summary>The fields whose values the server would refuse.</summary>
        public ArrayList Validate()
        {
            return new ArrayList(_fields.Where(f => !f.IsValid).ToList());
        }

        public void Save()
        {
            BatchSaveError[] errors = Store.BatchSave(new[] { this }, SaveFlags.None);
            if (errors.Length > 0) throw errors[0].Exception;
        }

        public override string ToString()
        {
            return Type.Name + " " + Id;
        }

        internal void Stored(IDictionary<string, object> values)
        {
            foreach (Field field in _fields)
            {
                object value;
                field.SetStored(values.TryGetValue(field.ReferenceName, out value) ? value : null);
            }
        }

        internal IDictionary<string, object> Values()
        {
            return _fields.ToDictionary(f => f.ReferenceName, f => f.Value);
        }
    }

    public class BatchSaveError
    {
        internal BatchSaveError(WorkItem workItem, Exception exception)
        {
            WorkItem = workItem;
            Exception = exception;
        }

        public WorkItem WorkItem { get; private set; }

        public Exception Exception { get; private set; }
    }

    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
