/*
 * Wraps the data object of a file attached to a scrum item. Its name, description and link are
 * read from the attachment schema's fields and written through SetDataWithUndoAction. It sits in
 * its parent's attachment collection and has no child collections of its own.
 */
using System;
using System.Collections;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// A file attached to a user story, task or bug.
    /// </summary>
    public class Attachment : DomainBase
    {
        public override string Name
        {
            // A missing name reads as string.Empty rather than null.
            get { return DataObject.GetData(Schema.AttachmentSchema.Name, string.Empty); }
            // Announces the change as "Name" through the mapping below, and records an undo edit
            // only when the stored value actually changed.
            set { SetDataWithUndoAction(Schema.AttachmentSchema.Name, value); }
        }

        public string Description
        {
            get { return DataObject.GetData(Schema.AttachmentSchema.Description, string.Empty); }
            set { SetDataWithUndoAction(Schema.AttachmentSchema.Description, value); }
        }

        public Uri Uri
        {
            get { return DataObject.GetData<Uri>(Schema.AttachmentSchema.Uri); }
            set { SetDataWithUndoAction(Schema.AttachmentSchema.Uri, value); }
        }

        internal override IDomainCollection ParentCollection
        {
            // Picks, from the parent's child collections, the one whose ItemType is Attachment, so
            // a parent is required.
            get { return Parent.SearchCollection<Attachment>(); }
        }

        internal override ICollection ChildCollections
        {
            // With an empty array, LoadChildData loads nothing and LoadChildDataAsyncDeep calls
            // back at once with DataResult.Empty.
            get { return new IDomainCollection[0]; }
        }

        protected override SchemaBase DomainSchema
        {
            get { return Schema.AttachmentSchema; }
        }

        /// <summary>
        /// There are no cached child collections to drop.
        /// </summary>
        protected override void ResetChildCollections()
        {
        }

        protected override void InitializeMappings()
        {
            base.InitializeMappings();
            // These mappings let the data layer's own change events on these fields reach
            // listeners under the property names.
            PropertySchemaMappings.Add(Schema.AttachmentSchema.Name, "Name", true);
            PropertySchemaMappings.Add(Schema.AttachmentSchema.Description, "Description", true);
            PropertySchemaMappings.Add(Schema.AttachmentSchema.Uri, "Uri", true);
        }
    }
}
