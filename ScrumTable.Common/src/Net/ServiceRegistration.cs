using System;

namespace ScrumTable.Common.Net
{
    /// <summary>
    /// Where a service of a project is found: the portal users open and the address of its
    /// service interface.
    /// </summary>
    public class ServiceRegistration
    {
        public static readonly ServiceRegistration Empty = new ServiceRegistration(null, null);

        public ServiceRegistration(Uri portalUri, Uri serviceUri)
        {
            PortalUri = portalUri;
            ServiceUri = serviceUri;
        }

        public Uri PortalUri { get; private set; }

        public Uri ServiceUri { get; private set; }

        public bool HasServiceUri
        {
            get { return ServiceUri != null; }
        }
    }
}
