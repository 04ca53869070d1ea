namespace ScrumTable.DL.Data.TFS.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSetting(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://tfsserver.example/_vti_bin/Lists.asmx")]
        public string ScrumTable_DL_Data_TFS_Services_SharePoint_Lists_Lists {
            get {
                return ((string)(this["ScrumTable_DL_Data_TFS_Services_SharePoint_Lists_Lists"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSetting(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://tfsserver.example:80/ReportServer/ReportService2005.asmx")]
        public string ScrumTable_DL_Data_TFS_Services_Reporting_ReportService_ReportingService2005 {
            get {
                return ((string)(this["ScrumTable_DL_Data_TFS_Services_Reporting_ReportService_ReportingService2005"]));
            }
        }
    }
}
