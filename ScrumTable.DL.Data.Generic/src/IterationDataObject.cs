/*
 * Wraps a cached iteration as a data object whose fields are reached through the iteration schema:
 * the name can only be read, while the start and end times can be read and written. The
 * constructor forwards the cache element's changing and changed events to the base class handlers
 * and registers a getter, plus a setter where writable, for each schema field. Releasing the
 * object removes both handlers again.
 */
using ScrumTable.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// An iteration of a project, read through the iteration schema; its dates can be changed.
    /// </summary>
    internal class IterationDataObject : DataObjectBase<IterationSchema, CacheIteration>
    {
        private readonly CacheIteration _data;

        protected sealed override IterationSchema TypedSchema
        {
            get { return ScrumTableSchema.IterationSchema; }
        }

        protected override CacheIteration Element
        {
            get { return _data; }
        }

        internal IterationDataObject(DataAccessObjectBase parent, CacheIteration data)
            : base(parent)
        {
            PreCondition.AssertNotNull(data, "data");

            _data = data;
            _data.PropertyChanged += OnDataPropertyChanged;
            _data.PropertyChanging += OnDataPropertyChanging;
            NameSchemaMappings.Add(TypedSchema.Name, schema => _data.Name);
            // The setter casts the value straight to DateTime, so a value of another type throws
            // an InvalidCastException and null throws a NullReferenceException; nothing is
            // converted.
            NameSchemaMappings.Add(TypedSchema.StartTime, schema => _data.StartTime, (schema, value) => _data.StartTime = (System.DateTime)value);
            NameSchemaMappings.Add(TypedSchema.EndTime, schema => _data.EndTime, (schema, value) => _data.EndTime = (System.DateTime)value);
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
            // Removing the handlers stops the cache iteration from still calling this object after
            // release and from keeping it reachable.
            _data.PropertyChanging -= OnDataPropertyChanging;
            _data.PropertyChanged -= OnDataPropertyChanged;
        }
    }
}
