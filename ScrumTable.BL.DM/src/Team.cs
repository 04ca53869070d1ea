/*
 * Exposes a team as a read-only domain object whose name comes from its data object. A team has no
 * child collections, and its parent collection is found by searching the parent for its Team
 * collection.
 */
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// Represents a team.
    /// </summary>
    public class Team : DomainBase
    {
        #region properties

        /// <inheritdoc />
        public override string Name
        {
            get { return DataObject.GetData(Schema.TeamSchema.Name, string.Empty); }
            set { }
        }

        /// <inheritdoc />
        internal override IDomainCollection ParentCollection
        {
            // The parent is searched for its Team collection rather than holding a direct
            // reference.
            get { return Parent.SearchCollection<Team>(); }
        }

        /// <inheritdoc />
        internal override System.Collections.ICollection ChildCollections
        {
            // Returning an empty array means a team has no child collections to load or walk.
            get { return new IDomainCollection[0]; }
        }

        /// <inheritdoc />
        protected override SchemaBase DomainSchema
        {
            get { return Schema.TeamSchema; }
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

            // This mapping lets a change to the team's name field be reported as a change to the
            // Name property.
            PropertySchemaMappings.Add(Schema.TeamSchema.Name, "Name", null);
        }
        #endregion
    }
}
