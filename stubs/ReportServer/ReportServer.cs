// Stand-in for a Reporting Services report server on this machine: answers the SOAP calls
// ListChildren and GetReportParameters of its report service (ReportService2005.asmx) with the
// reports added to it. It listens on http://127.0.0.1:<port>/ReportServer/ only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ReportServer
{
    public class ReportParameterInfo
    {
        public ReportParameterInfo(string name, string prompt, string type, string defaultValue, params string[] validValues)
        {
            Name = name;
            Prompt = prompt;
            Type = type;
            DefaultValue = defaultValue;
            ValidValues = validValues;
        }

        public string Name { get; private set; }
        public string Prompt { get; private set; }
        public string Type { get; private set; }
        public string DefaultValue { get; private set; }
        public string[] ValidValues { get; private set; }
    }

    public class ReportServerStandIn : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Rs = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        private readonly HttpListener _listener = new HttpListener();
        private readonly IDictionary<string, ReportParameterInfo[]> _reports = new Dictionary<string, ReportParameterInfo[]>();

        public ReportServerStandIn(int port)
        {
            BaseUri = new Uri("http://127.0.0.1:" + port + "/ReportServer/");
            ServiceUri = new Uri(BaseUri, "ReportService2005.asmx");
            _listener.Prefixes.Add(BaseUri.ToString());
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Uri BaseUri { get; private set; }

        public Uri ServiceUri { get; private set; }

        /// <summary>Adds a report by its full path, e.g. /TfsReports/Scrum/Burndown.</summary>
        public void AddReport(string path, params ReportParameterInfo[] parameters)
        {
            lock (_reports) { _reports[path] = parameters; }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                try { Answer(context); }
                catch (Exception e) { Reply(context, 500, Fault(e.Message)); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            XElement call;
            using (var reader = new StreamReader(context.Request.InputStream)) { call = XDocument.Load(reader).Root.Element(Soap + "Body").Elements().First(); }
            XElement result;
            lock (_reports)
            {
                switch (call.Name.LocalName)
                {
                    case "ListChildren": result = ListChildren((string)call.Element(Rs + "Item"), (bool)call.Element(Rs + "Recursive")); break;
                    case "GetReportParameters": result = GetReportParameters((string)call.Element(Rs + "Report")); break;
                    default: throw new NotSupportedException("The report service has no method " + call.Name.LocalName + ".");
                }
            }
            Reply(context, 200, new XElement(Rs + (call.Name.LocalName + "Response"), result));
        }

        /// <summary>
        /// A non-recursive listing here gives only the reports directly in the folder and no
        /// entries for subfolders, and every call gives each item a new random ID; a real report
        /// server also lists subfolders as items of type Folder and keeps an item's ID fixed.
        /// </summary>
        private XElement ListChildren(string folder, bool recursive)
        {
            string prefix = folder.TrimEnd('/') + "/";
            return new XElement(Rs + "CatalogItems", _reports.Keys
                .Where(path => path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && (recursive || path.IndexOf('/', prefix.Length) < 0))
                .Select(path => new XElement(Rs + "CatalogItem",
                    new XElement(Rs + "ID", Guid.NewGuid()),
                    new XElement(Rs + "Name", path.Substring(path.LastIndexOf('/') + 1)),
                    new XElement(Rs + "Path", path),
                    new XElement(Rs + "Type", "Report"))));
        }

        private XElement GetReportParameters(string path)
        {
            ReportParameterInfo[] parameters;
            if (!_reports.TryGetValue(path, out parameters)) throw new ArgumentException("The item '" + path + "' cannot be found.");
            // Every parameter is marked PromptUser true, and each valid value gets its own text as
            // its label; a real server takes both from the report definition.
            return new XElement(Rs + "Parameters", parameters.Select(parameter => new XElement(Rs + "ReportParameter",
                new XElement(Rs + "Name", parameter.Name),
                new XElement(Rs + "Type", parameter.Type),
                new XElement(Rs + "PromptUser", true),
                new XElement(Rs + "Prompt", parameter.Prompt),
                parameter.ValidValues.Length == 0 ? null : new XElement(Rs + "ValidValues", parameter.ValidValues.Select(value =>
                    new XElement(Rs + "ValidValue", new XElement(Rs + "Label", value), new XElement(Rs + "Value", value)))),
                new XElement(Rs + "DefaultValues", parameter.DefaultValue == null ? null : new XElement(Rs + "Value", parameter.DefaultValue)))));
        }

        private static XElement Fault(string message)
        {
            return new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", message));
        }

        private static void Reply(HttpListenerContext context, int status, XElement body)
        {
            byte[] answer = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body))).ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
