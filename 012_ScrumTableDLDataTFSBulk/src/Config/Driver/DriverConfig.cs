/*
 * Holds the driver settings deserialized from a DriverConfig XML element, chiefly a list of named
 * Service entries, and resolves the portal and reporting services from it. Lookups go through
 * GetService, which falls back to a new enabled Service of the requested name, so neither resolved
 * property returns null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data.Common.Config.Driver;
using System.Linq;

namespace ScrumTable.DL.Data.TFS.Bulk.Config.Driver
{
    [XmlRoot(ElementName = "DriverConfig")]
    public class DriverConfig : XmlConfigSectionBase, IDriverConfig
    {
        #region Fields

        /// <summary>
        /// Checked in this order, so a configured Wss service wins over a configured Portal
        /// service.
        /// </summary>
        private readonly String[] _portalServiceConfigNames = new[] { "Wss", "Portal" };
        private const String ReportingServiceConfigName = "Reporting";

        #endregion

        #region Properties

        [XmlArrayItem(Type = typeof(Service), ElementName = "Service")]
        [XmlArray("Services")]
        public List<Service> Services { get; set; }

        [XmlIgnore]
        internal Service PortalConfig
        {
            get
            {
                // Yields the first configured portal service; if none is configured, an
                // unconfigured default for "Wss".
                return (from portalSvcNames in _portalServiceConfigNames
                                        select new {portalServiceName = portalSvcNames, portalService = GetService(portalSvcNames) } 
                                        into tuple
                       where Services != null && Services.Any(svc => svc.Name == tuple.portalServiceName)
                                  select tuple.portalService).FirstOrDefault() ?? GetService(_portalServiceConfigNames[0]);
            }
        }

        [XmlIgnore]
        internal Service ReportingConfig
        {
            get { return GetService(ReportingServiceConfigName); }
        }

        #endregion

        #region Constructors

        public DriverConfig()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the first Service whose Name matches exactly (case-sensitive). When Services is
        /// null or has no match, it returns a fresh enabled Service that is not added to the list.
        /// </summary>
        private Service GetService(String serviceName)
        {
            Service service = Services != null ? Services.Where(svc => svc.Name == serviceName).FirstOrDefault() : null;

            return service ?? new Service { Enabled = true, Name = serviceName };
        }

        #endregion
    }
}
