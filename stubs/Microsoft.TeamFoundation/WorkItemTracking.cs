// Stand-in for the work item part of the Team Foundation Server client library
// (Microsoft.TeamFoundation.WorkItemTracking.Client). Work item types are built from their type
// definition XML (WITD: FIELDS with ALLOWEDVALUES and DEFAULT, WORKFLOW with STATES and
// TRANSITIONS); work items are kept by the in-memory TfsServer and found with WIQL (Wiql.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public enum FieldType { String, Integer, Double, DateTime, PlainText, Html, TreePath, History, Guid, Boolean }

    public enum FieldStatus { Valid, InvalidEmpty, InvalidNotEmpty, InvalidFormat, InvalidListValue, InvalidOldValue, InvalidNotOldValue, InvalidEmptyOrOldValue, InvalidNotEmptyOrOldValue, InvalidValueInOtherField, InvalidValueNotInOtherField, InvalidDate, InvalidTooLong, InvalidType, InvalidComputedField, InvalidPath, InvalidCharacters, InvalidUnknown }

    [Flags]
    public enum SaveFlags { None = 0, MergeLinks = 1, MergeAll = 2 }

    public class AllowedValuesCollection : IEnumerable
    {
        private readonly IList<string> _values;

        internal AllowedValuesCollection(IList<string> values) { _values = values; }

        public int Count { get { return _values.Count; } }

        public string this[int index] { get { return _values[index]; } }

        public bool Contains(string value) { return _values.Contains(value); }

        public IEnumerator GetEnumerator() { return _values.GetEnumerator(); }
    }

    public class FieldDefinition
    {
        internal FieldDefinition(int id, XmlElement definition, IList<string> allowedValues)
        {
            Id = id;
            Name = definition.GetAttribute("name");
            ReferenceName = definition.GetAttribute("refname");
            FieldType = (FieldType)Enum.Parse(typeof(FieldType), definition.GetAttribute("type"), true);
            AllowedValues = new AllowedValuesCollection(allowedValues);
            XmlElement defaultValue = definition.SelectSingleNode("DEFAULT") as XmlElement;
            DefaultValue = defaultValue == null ? null : defaultValue.GetAttribute("value");
            IsEditable = definition.SelectSingleNode("READONLY") == null;
            IsRequired = definition.SelectSingleNode("REQUIRED") != null;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public string ReferenceName { get; private set; }

        public FieldType FieldType { get; private set; }

        public AllowedValuesCollection AllowedValues { get; private set; }

        internal string DefaultValue { get; private set; }

        internal bool IsEditable { get; private set; }

        internal bool IsRequired { get; private set; }

        internal Type SystemType
        {
            get
            {
                switch (FieldType)
                {
                    case FieldType.Integer: return typeof(int);
                    case FieldType.Double: return typeof(double);
                    case FieldType.DateTime: return typeof(DateTime);
                    case FieldType.Boolean: return typeof(bool);
                    case FieldType.Guid: return typeof(Guid);
                    default: return typeof(string);
                }
            }
        }

        internal object Convert(object value)
        {
            if (value == null || value is string && ((string)value).Length == 0 && SystemType != typeof(string)) return null;
            if (SystemType == typeof(Guid)) return value is Guid ? value : new Guid(value.ToString());
            return System.Convert.ChangeType(value, SystemType, CultureInfo.InvariantCulture);
        }
    }

    public class FieldDefinitionCollection : IEnumerable
    {
        private readonly IList<FieldDefinition> _definitions;

        internal FieldDefinitionCollection(IList<FieldDefinition> definitions) { _definitions = definitions; }

        public int Count { get { return _definitions.Count; } }

        public FieldDefinition this[string name]
        {
            get
            {
                FieldDefinition definition = Find(name);
                if (definition == null) throw new FieldDefinitionNotExistException("TF26027: A field definition " + name + " in the work item type definition does not exist.");
                return definition;
            }
        }

        public bool Contains(string name) { return Find(name) != null; }

        public IEnumerator GetEnumerator() { return _definitions.GetEnumerator(); }

        private FieldDefinition Find(string name)
        {
            return _definitions.FirstOrDefault(d => string.Equals(d.ReferenceName, name, StringComparison.OrdinalIgnoreCase))
                ?? _definitions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class FieldDefinitionNotExistException : Exception
    {
        public FieldDefinitionNotExistException(string message) : base(message) { }
    }

    public class WorkItemType
    {
        private readonly XmlDocument _definition;

        /// <summary>Creates a type from its definition: a WITD element holding one WORKITEMTYPE.</summary>
        public WorkItemType(Project project, string definitionXml)
        {
            // The real type has no public constructor and is read from the server. Here any WITD
            // text makes a type, and core fields missing from it are added to the definition
            // first.
            _definition = new XmlDocument();
            _definition.LoadXml(definitionXml);
            XmlElement type = (XmlElement)_definition.DocumentElement.SelectSingleNode("WORKITEMTYPE");
            XmlElement fields = (XmlElement)type.SelectSingleNode("FIELDS");
            foreach (string[] core in CoreFields)
            {
                if (fields.SelectSingleNode("FIELD[@refname='" + core[1] + "']") != null) continue;
                XmlElement field = _definition.CreateElement("FIELD");
                field.SetAttribute("name", core[0]);
                field.SetAttribute("refname", core[1]);
                field.SetAttribute("type", core[2]);
                if (core.Length > 3) field.AppendChild(_definition.CreateElement("READONLY"));
                fields.AppendChild(field);
            }
            Project = project;
            Name = type.GetAttribute("name");
            IList<string> states = type.SelectNodes("WORKFLOW/STATES/STATE").Cast<XmlElement>().Select(s => s.GetAttribute("value")).ToList();
            IList<FieldDefinition> definitions = new List<FieldDefinition>();
            foreach (XmlElement field in type.SelectNodes("FIELDS/FIELD"))
            {
                IList<string> allowed = field.GetAttribute("refname") == CoreField.State
                    ? states
                    : field.SelectNodes("ALLOWEDVALUES/LISTITEM").Cast<XmlElement>().Select(i => i.GetAttribute("value")).ToList();
                definitions.Add(new FieldDefinition(definitions.Count + 1, field, allowed));
            }
            FieldDefinitions = new FieldDefinitionCollection(definitions);
        }

        /// <summary>The fields every work item has: name, reference name, type, and READONLY where set by the server.</summary>
        private static readonly string[][] CoreFields =
        {
            new[] { "ID", CoreField.Id, "Integer", "READONLY" },
            new[] { "Rev", CoreField.Rev, "Integer", "READONLY" },
            new[] { "Work Item Type", CoreField.WorkItemType, "String", "READONLY" },
            new[] { "Team Project", CoreField.TeamProject, "String", "READONLY" },
            new[] { "Iteration ID", CoreField.IterationId, "Integer", "READONLY" },
            new[] { "Title", "System.Title", "String" },
            new[] { "State", CoreField.State, "String" },
            new[] { "Iteration Path", CoreField.IterationPath, "TreePath" },
            new[] { "History", CoreField.History, "History" },
            new[] { "Changed Date", CoreField.ChangedDate, "DateTime", "READONLY" },
        };

        public string Name { get; private set; }

        public Project Project { get; private set; }

        public FieldDefinitionCollection FieldDefinitions { get; private set; }

        /// <summary>
        /// includeGlobalListsFlag is ignored, so the result is only a copy of the loaded definition
        /// plus the core fields the constructor added. The real method adds the global lists when
        /// the flag is true.
        /// </summary>
        public XmlDocument Export(bool includeGlobalListsFlag)
        {
            return (XmlDocument)_definition.CloneNode(true);
        }

        internal IEnumerable<string> InitialStates
        {
            get
            {
                return _definition.SelectNodes("//WORKFLOW/TRANSITIONS/TRANSITION[@from='']").Cast<XmlElement>().Select(t => t.GetAttribute("to"));
            }
        }

        internal bool CanMove(string from, string to)
        {
            return from == to || _definition.SelectNodes("//WORKFLOW/TRANSITIONS/TRANSITION").Cast<XmlElement>()
                .Any(t => t.GetAttribute("from") == (from ?? string.Empty) && t.GetAttribute("to") == to);
        }
    }

    public class WorkItemTypeCollection : IEnumerable
    {
        private readonly IList<WorkItemType> _types = new List<WorkItemType>();

        public int Count { get { return _types.Count; } }

        public WorkItemType this[string name]
        {
            get
            {
                WorkItemType type = _types.FirstOrDefault(t => t.Name == name);
                if (type == null) throw new WorkItemTypeDeniedOrNotExistException("TF26026: A work item type " + name + " does not exist.");
                return type;
            }
        }

        public bool Contains(string name) { return _types.Any(t => t.Name == name); }

        public IEnumerator GetEnumerator() { return _types.GetEnumerator(); }

        internal void Add(WorkItemType type) { _types.Add(type); }
    }

    public class WorkItemTypeDeniedOrNotExistException : Exception
    {
        public WorkItemTypeDeniedOrNotExistException(string message) : base(message) { }
    }

    public class Node
    {
        private readonly List<Node> _children = new List<Node>();

        internal Node(int id, string path, Node parent)
        {
            Id = id;
            Path = path;
            Parent = parent;
            // Each node gets a fresh random GUID in its URI, so URIs differ from run to run,
            // unlike the server's stable node URIs.
            Uri = new Uri("vstfs:///Classification/Node/" + Guid.NewGuid().ToString("D"));
            ChildNodes = new NodeCollection(_children);
        }

        public int Id { get; private set; }

        public string Name { get { return Path.Substring(Path.LastIndexOf('\\') + 1); } }

        public string Path { get; private set; }

        public Uri Uri { get; private set; }

        public Node Parent { get; private set; }

        public NodeCollection ChildNodes { get; private set; }

        internal DateTime? StartDate { get; set; }

        internal DateTime? FinishDate { get; set; }

        internal void Add(Node child) { _children.Add(child); }
    }

    public class NodeCollection : IEnumerable
    {
        private readonly IList<Node> _nodes;

        internal NodeCollection(IList<Node> nodes) { _nodes = nodes; }

        public int Count { get { return _nodes.Count; } }

        public Node this[int index] { get { return _nodes[index]; } }

        public IEnumerator GetEnumerator() { return _nodes.GetEnumerator(); }
    }

    public class Project
    {
        private readonly List<Node> _iterations = new List<Node>();

        internal Project(WorkItemStore store, int id, string name)
        {
            Store = store;
            Id = id;
            Name = name;
            Uri = new Uri("vstfs:///Classification/TeamProject/" + Guid.NewGuid().ToString("D"));
            WorkItemTypes = new WorkItemTypeCollection();
            IterationRootNodes = new NodeCollection(_iterations);
            // Every rights flag starts true and callers may set it. The real ones are read-only
            // and reflect the caller's permissions on the server.
            HasWorkItemReadRights = HasWorkItemReadRightsRecursive = HasWorkItemWriteRights = HasWorkItemWriteRightsRecursive = true;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public Uri Uri { get; private set; }

        public WorkItemStore Store { get; private set; }

        public WorkItemTypeCollection WorkItemTypes { get; private set; }

        public NodeCollection IterationRootNodes { get; private set; }

        public bool HasWorkItemReadRights { get; set; }

        public bool HasWorkItemReadRightsRecursive { get; set; }

        public bool HasWorkItemWriteRights { get; set; }

        public bool HasWorkItemWriteRightsRecursive { get; set; }

        /// <summary>Adds a work item type from its definition XML.</summary>
        public WorkItemType AddWorkItemType(string definitionXml)
        {
            var type = new WorkItemType(this, definitionXml);
            WorkItemTypes.Add(type);
            return type;
        }

        /// <summary>Adds an iteration below the project's iteration root, e.g. "Sprint 1".</summary>
        public Node AddIteration(string name, DateTime? startDate, DateTime? finishDate)
        {
            // The real project has no such method. Here the node sits straight under the project
            // with no parent, and its path is the project name, a backslash and the name, e.g.
            // "Proj\Sprint 1".
            var node = new Node(Store.Server.NextNodeId(), Name + "\\" + name, null) { StartDate = startDate, FinishDate = finishDate };
            _iterations.Add(node);
            return node;
        }

        internal IEnumerable<Node> AllIterations
        {
            get { return Flatten(_iterations); }
        }

        private static IEnumerable<Node> Flatten(IEnumerable<Node> nodes)
        {
            return nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.ChildNodes.Cast<Node>())));
        }
    }

    public class ProjectCollection : IEnumerable
    {
        private readonly IList<Project> _projects = new List<Project>();

        public int Count { get { return _projects.Count; } }

        public Project this[string name] { get { return _projects.First(p => p.Name == name); } }

        public IEnumerator GetEnumerator() { return _projects.GetEnumerator(); }

        internal void Add(Project project) { _projects.Add(project); }
    }
}
