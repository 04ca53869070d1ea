// Stand-in for the identity part of the Team Foundation Server client library
// (Microsoft.TeamFoundation.Framework.*): identities held by the in-memory TfsServer.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Framework.Common;

namespace Microsoft.TeamFoundation.Framework.Common
{
    public enum IdentitySearchFactor { AccountName, DisplayName, MailAddress }

    public enum MembershipQuery { None, Direct, Expanded }

    public enum ReadIdentityOptions { None }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    public static class IdentityAttributeTags
    {
        public const string AccountName = "Account";
        public const string Domain = "Domain";
        public const string MailAddress = "Mail";
    }

    public class TeamFoundationIdentity
    {
        private readonly IDictionary<string, string> _attributes = new Dictionary<string, string>();

        public TeamFoundationIdentity(string displayName, string accountName, string domain, string mailAddress, bool isContainer)
        {
            TeamFoundationId = Guid.NewGuid();
            DisplayName = displayName;
            IsContainer = isContainer;
            _attributes[IdentityAttributeTags.AccountName] = accountName;
            _attributes[IdentityAttributeTags.Domain] = domain;
            _attributes[IdentityAttributeTags.MailAddress] = mailAddress;
        }

        public Guid TeamFoundationId { get; private set; }

        public string DisplayName { get; private set; }

        public bool IsContainer { get; private set; }

        public string GetAttribute(string name, string defaultValue)
        {
            string value;
            return _attributes.TryGetValue(name, out value) && value != null ? value : defaultValue;
        }
    }

    public interface IIdentityManagementService
    {
        TeamFoundationIdentity[][] ReadIdentities(IdentitySearchFactor searchFactor, string[] searchFactorValues, MembershipQuery queryMembership, ReadIdentityOptions readOptions);
    }

    internal class IdentityManagementService : IIdentityManagementService
    {
        private readonly IList<TeamFoundationIdentity> _identities;

        internal IdentityManagementService(IList<TeamFoundationIdentity> identities) { _identities = identities; }

        /// <summary>
        /// queryMembership and readOptions are ignored and the identities carry no member lists;
        /// the client library fills in direct or expanded membership on the returned identities
        /// when asked.
        /// </summary>
        public TeamFoundationIdentity[][] ReadIdentities(IdentitySearchFactor searchFactor, string[] searchFactorValues, MembershipQuery queryMembership, ReadIdentityOptions readOptions)
        {
            return searchFactorValues.Select(value => _identities.Where(identity => Matches(identity, searchFactor, value)).ToArray()).ToArray();
        }

        private static bool Matches(TeamFoundationIdentity identity, IdentitySearchFactor searchFactor, string value)
        {
            switch (searchFactor)
            {
                case IdentitySearchFactor.DisplayName: return identity.DisplayName == value;
                case IdentitySearchFactor.MailAddress: return identity.GetAttribute(IdentityAttributeTags.MailAddress, null) == value;
                default: return identity.GetAttribute(IdentityAttributeTags.AccountName, null) == value;
            }
        }
    }
}
