using System;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// Represents a report.
    /// </summary>
    public class Report : DomainBase
    {
        private DomainCollection<DomainMeta<NamedValue>> _fieldMeta;

        /// <summary>
        /// Gets the attribute collection.
        /// </summary>
        /// <value>The attribute collection.</value>
        public DomainCollection<DomainMeta<NamedValue>> FieldMeta
        {
            get
            {
                if (_fieldMeta == null)
                {
                    // Created on first access and kept until ResetChildCollections clears it; the
                    // collection is read-only and has this report as its parent.
                    _fieldMeta = new DomainCollection<DomainMeta<NamedValue>>(true, Context, this, ContextInternal.Data.Storage[Schema.MetaSchema]);
                }
                return _fieldMeta;
            }
        }

        #region properties

        /// <inheritdoc />
        public override string Name
        {
            get { return DataObject.GetData(Schema.ReportSchema.Name, string.Empty); }
            set { }
        }

        /// <summary>
        /// Gets the path to the report file must be any uri to a arbitrary application.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get { return DataObject.GetData(Schema.ReportSchema.Path, string.Empty); }
        }

        /// <summary>
        /// Gets the full path to the report file.
        /// </summary>
        /// <value>The path.</value>
        public Uri FullPath
        {
            get { return DataObject.GetData<Uri>(Schema.ReportSchema.FullPath); }
        }

        /// <inheritdoc />
        internal override IDomainCollection ParentCollection
        {
            get { return Parent.SearchCollection<Report>(); }
        }

        /// <inheritdoc />
        internal override System.Collections.ICollection ChildCollections
        {
            // Reading this property creates the field meta collection if it does not exist yet.
            get { return new IDomainCollection[] { FieldMeta }; }
        }

        /// <inheritdoc />
        protected override SchemaBase DomainSchema
        {
            get { return Schema.ReportSchema; }
        }

        /// <summary>
        /// Gets the post command arguments as query string with placeholders for the arguments.
        /// </summary>
        /// <value>The post command arguments.</value>
        private string PostCommandArguments
        {
            get { return DataObject.GetData(Schema.ReportSchema.PostCommandArguments, string.Empty); }
        }


        /// <summary>
        /// Gets the post command arguments as query string with corresponding values.
        /// </summary>
        /// <value>The post command arguments.</value>
        public string ToPostCommandArguments(IEnumerable<Pair<string, string>> items)
        {
            // Fills the placeholders of the stored argument template with the given name and value
            // pairs.
            return UriUtil.CreateQueryString(PostCommandArguments, items);
        }

        #endregion

        #region inherited methods from DomainBase

        protected override void ResetChildCollections()
        {
            // Dropping the field makes the next read of FieldMeta build a new collection.
            _fieldMeta = null;
        }

        /// <inheritdoc />
        protected override void InitializeMappings()
        {
            base.InitializeMappings();

            PropertySchemaMappings.Add(Schema.ReportSchema.Name, "Name", null);
            PropertySchemaMappings.Add(Schema.ReportSchema.Path, "Path", null);
            PropertySchemaMappings.Add(Schema.ReportSchema.FullPath, "FullPath", null);
            PropertySchemaMappings.Add(Schema.ReportSchema.PostCommandArguments, "PostCommandArguments", null);
        }
        #endregion
    }
}
