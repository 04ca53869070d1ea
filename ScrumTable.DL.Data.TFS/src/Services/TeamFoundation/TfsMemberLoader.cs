/*
 * Looks up Team Foundation identities by display name through an identity management service and
 * returns them as one flat list. The service is given once to the constructor and reused for every
 * lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
    public class TfsMemberLoader
    {
        private readonly IIdentityManagementService _memberManagerSvc;

        public TfsMemberLoader(IIdentityManagementService memberSvc)
        {
            PreCondition.AssertNotNull(memberSvc, "memberSvc");
            _memberManagerSvc = memberSvc;
        }

        public ICollection<TeamFoundationIdentity> GetMembers(ICollection<string> displayNames)
        {
            PreCondition.AssertNotNull(displayNames, "displayNames");
            var members = _memberManagerSvc
                            .ReadIdentities(IdentitySearchFactor.DisplayName, displayNames.ToArray(),
                                            MembershipQuery.None, ReadIdentityOptions.None);
            ICollection<TeamFoundationIdentity> ret = new List<TeamFoundationIdentity>();
            // One inner array comes back for each requested name; all its identities are added, so
            // the result can hold more entries than there were names.
            foreach (var member in members)
                foreach (var m in member) ret.Add(m);
            return ret;
        }
    }
}
