/*
 * Wraps a cached project as a data object whose only field, the name, is read through the project
 * schema. While the object lives, the cache element's changing and changed events go to the base
 * class handlers; releasing the object unhooks them.
 */
using ScrumTable.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// A project, read through the project schema.
    /// </summary>
    internal class ProjectDataObject : DataObjectBase<ProjectSchema, CacheProject>
    {
        private readonly CacheProject _data;

        protected sealed override ProjectSchema TypedSchema
        {
            get { return ScrumTableSchema.ProjectSchema; }
        }

        protected override CacheProject Element
        {
            get { return _data; }
        }

        internal ProjectDataObject(DataAccessObjectBase parent, CacheProject data)
            : base(parent)
        {
            PreCondition.AssertNotNull(data, "data");

            _data = data;
            _data.PropertyChanged += OnDataPropertyChanged;
            _data.PropertyChanging += OnDataPropertyChanging;
            // Only a getter is registered, so the project name cannot be written through this
            // object.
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
