/*
 * Read-only data object over a CacheReport. The constructor maps the report schema's name, path,
 * full path and post-command argument fields to getters with null setters, so reads through the
 * indexer return report fields and any write through it throws InvalidOperationException.
 */
using ScrumTable.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic
{
    internal class ReportDataObject : DataObjectBase<ReportSchema, CacheReport>
    {
        #region fields
        private readonly CacheReport _data;
        #endregion fields

        #region properties
        #region protected
        /// <summary>
        /// Resolved from the shared ScrumTableV1 schema of the parent's context on every access.
        /// </summary>
        protected sealed override ReportSchema TypedSchema
        {
            get { return (ScrumTableSchema.ReportSchema); }
        }

        protected override CacheReport Element
        {
            get { return (_data); }
        }
        #endregion protected
        #endregion properties

        #region con-/destructors
        /// <summary>
        /// TypedSchema is usable here because the base constructor has already stored the parent
        /// that ScrumTableSchema reads through.
        /// </summary>
        internal ReportDataObject(DataAccessObjectBase parent, CacheReport report)
            : base(parent)
        {
            PreCondition.AssertNotNull(report, "report");

            _data = report;

            NameSchemaMappings.Add(TypedSchema.Name, GetName, null);
            NameSchemaMappings.Add(TypedSchema.Path, GetPath, null);
            NameSchemaMappings.Add(TypedSchema.FullPath, GetFullPath, null);
            NameSchemaMappings.Add(TypedSchema.PostCommandArguments, GetPostCommandArguments, null);
        }
        #endregion con-/destructors

        #region methods
        /// <summary>
        /// The schema argument is ignored; each getter returns one fixed report field.
        /// </summary>
        private object GetName(SchemaBase schema)
        {
            return _data.Name;
        }
        private object GetPath(SchemaBase schema)
        {
            return _data.Path;
        }
        private object GetFullPath(SchemaBase schema)
        {
            return _data.FullPath;
        }
        private object GetPostCommandArguments(SchemaBase schema)
        {
            return _data.PostCommandArguments;
        }
        #endregion methods
    }
}
