/*
 * Looks up Team Foundation identities by display name through the identity management service. It
 * flattens the per-name results into a single list.
 */
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;

namespace ScrumTable.DL.Data.TFS.Services.TeamFoundation
{
	public class TfsMemberLoader
	{
		readonly IIdentityManagementService _memberManagerSvc;

		public TfsMemberLoader(IIdentityManagementService memberSvc)
		{
			PreCondition.AssertNotNull(memberSvc, "memberSvc");
			_memberManagerSvc = memberSvc;
		}

        public ICollection<TeamFoundationIdentity> GetMembers(ICollection<string> displayNames)
        {
            PreCondition.AssertNotNull(displayNames, "displayNames");
            // The result holds one array of matches per display name, and a name may match several
            // identities or none.
            var tfsIdentities = _memberManagerSvc.ReadIdentities(IdentitySearchFactor.DisplayName,
                                                                 displayNames.ToArray(), MembershipQuery.None,
                                                                 ReadIdentityOptions.None);
            // Flattening drops the link between a name and its matches, and any identity matched
            // by more than one name appears more than once.
            var identities = new List<TeamFoundationIdentity>();
            foreach (var tfsIdentityArray in tfsIdentities)
            {
                foreach (var tfsIdentity in tfsIdentityArray)
                {
                    identities.Add(tfsIdentity);
                }
            }
            return identities;
        }
	}
}
