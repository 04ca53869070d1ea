/*
 * Exposes one project member as a read-only view over its data object: name, e-mail, picture,
 * login flag and the teams the member belongs to. Team assignments are stored as id chains and
 * resolved against the owning project's team collection on each read. A member has no child
 * collections, and only Name and AssignedTeams are mapped to schema fields for change
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// Represents a member of a project.
    /// </summary>
    public class Member : DomainBase
    {
        #region properties

        public ICollection<Team> AssignedTeams
        {
            // The stored TeamIds value is turned into a fresh list on every read, so callers get a
            // snapshot rather than a live collection.
            get { return DataObject.GetData(Schema.MemberSchema.TeamIds, data =>
            {
                IList<Team> result = new List<Team>();
                // Any value that is not a MultiValueChain, including null, yields an empty list
                // instead of an error.
                var teams = data as MultiValueChain<string>;
                if (teams != null)
                {
                    foreach (ValueChain<string> chain in teams.MultiChain)
                    {
                        // Only the last id of each chain is used; ids with no matching team in the
                        // project are skipped, since the Teams indexer would throw for an unknown
                        // id.
                        if (ParentProject.Teams.ContainsId(chain.Top))
                        {
                            result.Add(ParentProject.Teams[chain.Top]);
                        }
                    }
                }
                return result;
            }); }
        }

        /// <inheritdoc />
        public override string Name
        {
            get { return DataObject.GetData(Schema.MemberSchema.Name, string.Empty); }
            set { }
        }

        public string EMail
        {
            get { return DataObject.GetData(Schema.MemberSchema.EMail, string.Empty); }
        }

        public Uri PictureUri
        {
            get { return DataObject.GetData<Uri>(Schema.MemberSchema.PictureUri); }
        }

        public bool CanLogIn
        {
            get { return DataObject.GetData(Schema.MemberSchema.HasLoginData, false); }
        }

        /// <inheritdoc />
        internal override IDomainCollection ParentCollection
        {
            // The parent is searched for its Member collection rather than holding a direct
            // reference.
            get { return Parent.SearchCollection<Member>(); }
        }

        /// <inheritdoc />
        internal override System.Collections.ICollection ChildCollections
        {
            get { return new IDomainCollection[0]; }
        }
        protected override SchemaBase DomainSchema
        {
            get
            {
                return Schema.MemberSchema;
            }
        }

        #endregion

        #region inherited methods from DomainBase

        /// <inheritdoc />
        protected override void ResetChildCollections()
        {
        }

        /// <inheritdoc />
        protected override void InitializeMappings()
        {
            base.InitializeMappings();

            // These mappings tie schema fields to property names, so a change to TeamIds is
            // reported as a change to AssignedTeams.
            PropertySchemaMappings.Add(Schema.MemberSchema.Name, "Name", null);
            PropertySchemaMappings.Add(Schema.MemberSchema.TeamIds, "AssignedTeams", null);
        }
        #endregion
    }
}
