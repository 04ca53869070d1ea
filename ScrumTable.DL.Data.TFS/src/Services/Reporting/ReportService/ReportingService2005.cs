/*
 * SOAP client for two report server calls, with the XML types they exchange. Each call hands its
 * arguments to Invoke, which sends them to the address set at construction and returns the decoded
 * reply; the reply's first element is the call's result. The enums and classes carry the service's
 * namespace, so the XML serializer reads and writes their elements under it.
 */
namespace ScrumTable.DL.Data.TFS.Services.Reporting.ReportService {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// SOAP client of the report server web service, with the calls that RsContext makes.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ReportingService2005Soap", Namespace = ReportingService2005.ServiceNamespace)]
    public partial class ReportingService2005 : SoapHttpClientProtocol {
        
        /// <summary>
        /// Used by the binding, the SOAP actions and every XML type below; if it changed, requests
        /// and replies would no longer match the service.
        /// </summary>
        internal const string ServiceNamespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";
        
        public ReportingService2005() {
            // The address comes from the assembly's settings and can be replaced through Url
            // before a call.
            this.Url = global::ScrumTable.DL.Data.TFS.Properties.Settings.Default.ScrumTable_DL_Data_TFS_Services_Reporting_ReportService_ReportingService2005;
        }
        
        [SoapDocumentMethod(ServiceNamespace + "/ListChildren", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("CatalogItems")]
        public CatalogItem[] ListChildren(string Item, bool Recursive) {
            // Invoke looks up the attributes of the method named by its first argument, so the
            // string has to match this method's name.
            object[] results = this.Invoke("ListChildren", new object[] { Item, Recursive });
            return ((CatalogItem[])(results[0]));
        }
        
        [SoapDocumentMethod(ServiceNamespace + "/GetReportParameters", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Parameters")]
        public ReportParameter[] GetReportParameters(string Report, string HistoryID, bool ForRendering, ParameterValue[] Values, DataSourceCredentials[] Credentials) {
            // The arguments are sent in the order of the parameters, and the result is read from a
            // Parameters element.
            object[] results = this.Invoke("GetReportParameters", new object[] { Report, HistoryID, ForRendering, Values, Credentials });
            return ((ReportParameter[])(results[0]));
        }
    }
    
    /// <summary>
    /// The serializer writes and reads these values by member name, so renaming a member breaks the
    /// exchange with the service.
    /// </summary>
    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    public enum ItemTypeEnum {
        Unknown,
        Folder,
        Report,
        Resource,
        LinkedReport,
        DataSource,
        Model,
    }
    
    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    public enum ParameterTypeEnum {
        Boolean,
        DateTime,
        Integer,
        Float,
        String,
    }
    
    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    public partial class CatalogItem {
        /// <summary>
        /// Public properties are serialized as elements named after them, here and in the classes
        /// below.
        /// </summary>
        public string ID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public ItemTypeEnum Type { get; set; }
    }
    
    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    public partial class ValidValue {
        public string Label { get; set; }
        public string Value { get; set; }
    }
    
    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    public partial class ReportParameter {
        public string Name { get; set; }
        public ParameterTypeEnum Type { get; set; }
        public bool PromptUser { get; set; }
        public string Prompt { get; set; }
        public ValidValue[] ValidValues { get; set; }
        /// <summary>
        /// Each default value is its own element named Value inside the DefaultValues element.
        /// </summary>
        [XmlArrayItem("Value")]
        public string[] DefaultValues { get; set; }
    }
    
    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    public partial class ParameterValue {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Label { get; set; }
    }
    
    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    public partial class DataSourceCredentials {
        public string DataSourceName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
    
    [XmlType(Namespace = ReportingService2005.ServiceNamespace)]
    public partial class Warning {
        public string Code { get; set; }
        public string Severity { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public string Message { get; set; }
    }
}
