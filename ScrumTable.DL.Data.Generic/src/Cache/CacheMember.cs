/*
 * Holds one cached project member: identity and contact fields, a login flag, and the names of the
 * teams the member belongs to. Team names are matched against the owning project's teams on each
 * read, and any name without a matching team is dropped. Both team properties return empty results
 * when the member has no project. CreateCloneInstance rebuilds the member through the constructor
 * from its stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;

namespace ScrumTable.DL.Data.Generic.Cache
{
    public class CacheMember : CacheElementBase
    {
        /// <summary>
        /// The reference name is the display name, which the constructor turns into an empty string
        /// when it is null.
        /// </summary>
        public override string ReferenceName { get { return DisplayName; } }
        public string Domain { get; private set; }
        public string AccountName { get; private set; }
        public string DisplayName { get; private set; }
        public string MailAddress { get; private set; }
        public Uri PictureUrl { get; set; }
        public bool HasLogInData { get; private set; }
        public IEnumerable<string> Teams { get; private set; }
        public ValueChain<string> AssignedToTeamChains 
        {
            get
            {
                if (Project == null) return ValueChain<string>.Empty;

                // Builds one two-part chain per resolved team, holding the project id and then the
                // team id. For example, two resolved teams give a MultiValueChain of two chains.
                return new MultiValueChain<string>(AssignedToTeams.Select(cacheTeam => new ValueChain<string>(Project.UniqueId, cacheTeam.UniqueId)));
            }
        }
        public IEnumerable<CacheTeam> AssignedToTeams
        {
            get
            {
                if (Project == null) return new CacheTeam[0];

                // Each entry in Teams is compared with a team's ReferenceName. The query is lazy,
                // so it reads the project's teams as they are when the result is enumerated.
                return
                    Teams
                        .Select(teamUniqueId => Project.Teams.TryGetBy(t => t.ReferenceName == teamUniqueId))
                        .Where(team => team != null);
            }
        }

        /// <summary>
        /// Null strings become empty strings and null teams become an empty array, but backEndId is
        /// stored as given.
        /// </summary>
        internal CacheMember(string uniqueId, double orderIndex, string displayName, string mailAddress, string accountName, string domain, string backEndId, bool hasLogInData, IEnumerable<string> teams)
            : base(uniqueId, -1, displayName, -1, orderIndex)
        {
            DisplayName = displayName ?? string.Empty; 
            MailAddress = mailAddress ?? string.Empty;
            Domain = domain ?? string.Empty;
            AccountName = accountName ?? string.Empty;
            BackEndId = backEndId;
            HasLogInData = hasLogInData;
            Teams = teams ?? new string[0];
        }

        protected override CacheElementBase CreateCloneInstance()
        {
            return new CacheMember(UniqueId, OrderIndex, DisplayName, MailAddress, AccountName, Domain, BackEndId, HasLogInData, Teams);
        }
    }
}
