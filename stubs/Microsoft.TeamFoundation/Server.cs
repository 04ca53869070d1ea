// Stand-in for the Team Foundation Server registration and structure services
// (Microsoft.TeamFoundation.Server): service entries and iteration dates of the in-memory TfsServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Microsoft.TeamFoundation.Server
{
    public class ServiceInterface
    {
        public ServiceInterface(string name, string url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; private set; }

        public string Url { get; private set; }
    }

    public class RegistrationEntry
    {
        public RegistrationEntry(string type, ServiceInterface[] serviceInterfaces)
        {
            Type = type;
            ServiceInterfaces = serviceInterfaces;
        }

        public string Type { get; private set; }

        public ServiceInterface[] ServiceInterfaces { get; private set; }
    }

    public interface IRegistration
    {
        RegistrationEntry[] GetRegistrationEntries(string toolId);
    }

    internal class Registration : IRegistration
    {
        private readonly IList<RegistrationEntry> _entries;

        internal Registration(IList<RegistrationEntry> entries) { _entries = entries; }

        public RegistrationEntry[] GetRegistrationEntries(string toolId)
        {
            return _entries.Where(entry => entry.Type == toolId).ToArray();
        }
    }
}

namespace Microsoft.TeamFoundation.Server
{
    using System.Globalization;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;

    public class NodeInfo
    {
        internal NodeInfo(string name, string uri, string structureType)
        {
            Name = name;
            Uri = uri;
            StructureType = structureType;
        }

        public string Name { get; private set; }

        public string Uri { get; private set; }

        public string StructureType { get; private set; }
    }

    public interface ICommonStructureService4
    {
        NodeInfo[] ListStructures(string projectUri);

        XmlElement GetNodesXml(string[] nodeUris, bool childNodes);

        void SetIterationDates(string nodeUri, DateTime? startDate, DateTime? finishDate);
    }

    /// <summary>The iteration tree of each project: its root is the structure "Iteration" with the project's URI below "Iteration/".</summary>
    internal class CommonStructureService : ICommonStructureService4
    {
        private const string IterationRootPrefix = "Iteration/";
        private readonly WorkItemStore _store;

        internal CommonStructureService(WorkItemStore store) { _store = store; }

        public NodeInfo[] ListStructures(string projectUri)
        {
            // Only the iteration structure is listed, under a URI built from the project URI; the
            // server's ListStructures also returns the project's area structure, of type
            // ProjectModelHierarchy.
            return new[] { new NodeInfo("Iteration", IterationRootPrefix + projectUri, "ProjectLifecycle") };
        }

        public XmlElement GetNodesXml(string[] nodeUris, bool childNodes)
        {
            var document = new XmlDocument();
            XmlElement root = document.CreateElement("Nodes");
            document.AppendChild(root);
            // childNodes is ignored: a project's iteration root yields one flat Node per iteration
            // of that project and any other URI yields nothing, whereas the server returns each
            // requested node with its children nested below it.
            foreach (string nodeUri in nodeUris)
            {
                foreach (Project project in _store.Projects)
                {
                    if (IterationRootPrefix + project.Uri != nodeUri) continue;
                    foreach (Node node in project.AllIterations)
                    {
                        XmlElement element = document.CreateElement("Node");
                        element.SetAttribute("NodeID", node.Uri.ToString());
                        element.SetAttribute("Name", node.Name);
                        element.SetAttribute("Path", node.Path);
                        if (node.StartDate.HasValue) element.SetAttribute("StartDate", node.StartDate.Value.ToString("s", CultureInfo.InvariantCulture));
                        if (node.FinishDate.HasValue) element.SetAttribute("FinishDate", node.FinishDate.Value.ToString("s", CultureInfo.InvariantCulture));
                        root.AppendChild(element);
                    }
                }
            }
            return root;
        }

        public void SetIterationDates(string nodeUri, DateTime? startDate, DateTime? finishDate)
        {
            Node node = _store.Projects.Cast<Project>().SelectMany(p => p.AllIterations).FirstOrDefault(n => n.Uri.ToString() == nodeUri);
            if (node == null) throw new ArgumentException("TF200016: The node " + nodeUri + " does not exist.", "nodeUri");
            if (startDate.HasValue != finishDate.HasValue) throw new ArgumentException("TF400501: Both the start and the finish date must be set, or neither.");
            node.StartDate = startDate;
            node.FinishDate = finishDate;
        }
    }
}
