/*
 * Wraps a cached team as a data object whose only field, the name, is read through the team
 * schema. The cache element's changing and changed events go to the base class handlers until the
 * object is released.
 */
using ScrumTable.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// A team of a project, read through the team schema.
    /// </summary>
    internal class TeamDataObject : DataObjectBase<TeamSchema, CacheTeam>
    {
        private readonly CacheTeam _data;

        protected sealed override TeamSchema TypedSchema
        {
            get { return ScrumTableSchema.TeamSchema; }
        }

        protected override CacheTeam Element
        {
            get { return _data; }
        }

        internal TeamDataObject(DataAccessObjectBase parent, CacheTeam data)
            : base(parent)
        {
            PreCondition.AssertNotNull(data, "data");

            _data = data;
            _data.PropertyChanged += OnDataPropertyChanged;
            _data.PropertyChanging += OnDataPropertyChanging;
            // No setter is registered, so the team name cannot be changed through this object.
            NameSchemaMappings.Add(TypedSchema.Name, schema => _data.Name);
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
            // The handlers are removed in the reverse order of being added, after the base release
            // has run.
            _data.PropertyChanging -= OnDataPropertyChanging;
            _data.PropertyChanged -= OnDataPropertyChanged;
        }
    }
}
