/*
 * Wraps a cached attachment so that its name, description and URI can be read and written by
 * schema field. The constructor registers a getter and a setter for each field in
 * NameSchemaMappings and subscribes to the attachment's change events. ReleaseManagedResources
 * removes those subscriptions again.
 */
using ScrumTable.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// A file attached to a work item, read and written through the attachment schema.
    /// </summary>
    internal class AttachmentDataObject : DataObjectBase<AttachmentSchema, CacheAttachment>
    {
        private readonly CacheAttachment _data;

        protected sealed override AttachmentSchema TypedSchema
        {
            get { return ScrumTableSchema.AttachmentSchema; }
        }

        protected override CacheAttachment Element
        {
            get { return _data; }
        }

        internal AttachmentDataObject(DataAccessObjectBase parent, CacheAttachment data)
            : base(parent)
        {
            PreCondition.AssertNotNull(data, "data");

            _data = data;
            // These subscriptions must be removed in ReleaseManagedResources. Otherwise the
            // attachment keeps a delegate to this object, and so keeps it reachable.
            _data.PropertyChanged += OnDataPropertyChanged;
            _data.PropertyChanging += OnDataPropertyChanging;
            // The setters cast the incoming value. A value of another type throws
            // InvalidCastException instead of being stored; Uri, for example, needs a System.Uri.
            NameSchemaMappings.Add(TypedSchema.Name, schema => _data.Name, (schema, value) => _data.Name = (string)value);
            NameSchemaMappings.Add(TypedSchema.Description, schema => _data.Description, (schema, value) => _data.Description = (string)value);
            NameSchemaMappings.Add(TypedSchema.Uri, schema => _data.Uri, (schema, value) => _data.Uri = (System.Uri)value);
        }

        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();
            _data.PropertyChanging -= OnDataPropertyChanging;
            _data.PropertyChanged -= OnDataPropertyChanged;
        }
    }
}
