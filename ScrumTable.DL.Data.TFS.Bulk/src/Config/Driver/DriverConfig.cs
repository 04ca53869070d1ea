/*
 * Holds the driver's XML configuration, a list of named Service entries, and looks up particular
 * services by name. PortalConfig and ReportingConfig both go through GetService. GetService
 * returns the configured entry with that name. If the list is null or has no match, it returns a
 * new enabled Service carrying that name. Callers therefore always get a non-null Service, even
 * with an empty configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data.Common.Config.Driver;

namespace ScrumTable.DL.Data.TFS.Bulk.Config.Driver
{
    [System.Xml.Serialization.XmlRoot(ElementName = "DriverConfig")]
    public class DriverConfig : XmlConfigSectionBase, IDriverConfig
    {
        #region Constants

        private const string ReportingServiceConfigName = "Reporting";
        /// <summary>
        /// The order sets the priority: a configured "Wss" entry wins over a configured "Portal"
        /// entry.
        /// </summary>
        private readonly String[] _portalServiceConfigNames =
            new[] {"Wss", "Portal"};

        #endregion

        #region Data

        /// <summary>
        /// Filled from &lt;Services&gt;&lt;Service .../&gt;&lt;/Services&gt;. It can be null when
        /// the element is absent, and both lookups check for that.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Services")]
        [System.Xml.Serialization.XmlArrayItem(typeof(Service), ElementName="Service")]
        public List<Service> Services { get; set; }

        /// <summary>
        /// Yields the first configured portal service, "Wss" before "Portal"; if none is
        /// configured, a default one for "Wss".
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        internal Service PortalConfig
        {
            get
            {
                // Only names that really appear in Services pass the filter. Example: with only
                // "Portal" configured, the "Portal" entry is returned. With neither configured,
                // FirstOrDefault gives null and a default "Wss" service is built.
                return
                    _portalServiceConfigNames.Select(portalSvcNames => new {portalSvcNames, portalService = GetService(portalSvcNames)})
                        .Where(e => Services != null && Services.Any(svc => svc.Name == e.portalSvcNames))
                        .Select(e => e.portalService)
                        .FirstOrDefault() ?? GetService(_portalServiceConfigNames[0]);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        internal Service ReportingConfig
        {
            get { return GetService(ReportingServiceConfigName); }
        }

        #endregion

        #region Public Members

        private Service GetService(String serviceName)
        {
            Service result = null;
            if (Services != null)
            {
                // With duplicate names, the first entry in the list wins.
                result = Services.Where(svc => svc.Name == serviceName).FirstOrDefault();
            }
            if (result == null)
            {
                // A service that is not configured counts as enabled.
                result = new Service
                             {
                                 Enabled = true,
                                 Name = serviceName
                             };
            }
            return result;
        }

        #endregion
    }
}
