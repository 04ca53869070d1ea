using System;
using System.Collections;
using ScrumTable.Common.Data;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.BL.DM.DataManagement
{
	public class DomainMeta : DomainBase, IDomainMeta
	{
		#region Properties

        /// <summary>Gets the field name. The name is read from the database, so it is shown in the language that was active when inserting the data.</summary>
		public override string Name
		{
			get { return DataObject.GetData(Schema.MetaSchema.Name, String.Empty); }
			set
			{
				// No operation. Name is read-only
			}
		}
		public string DisplayName
		{
			get { return DataObject.GetData(Schema.MetaSchema.DisplayName, String.Empty); }
		}
		/// <summary>Gets an IEnumerable enumerating all allowed values for the given meta-object.
		/// This value may be null, in which case no strict allowed values are defined.
		/// In this case SuggestedValues should be used. When used, the application preferably does not enforce these restrictions, but offers them as a list to pick from.</summary>
		public IEnumerable AllowedValues
		{
			// An empty array is returned when no values are stored, so the result is never null
			// from this default.
			get { return DataObject.GetData<IEnumerable>(Schema.MetaSchema.AllowedValues, new object[] { }); }
		}
		/// <summary>Similar to List of AllowedValues but not enforced. Returns an empty collection if no values are present.</summary>
		public IEnumerable SuggestedValues
		{
			get { return DataObject.GetData<IEnumerable>(Schema.MetaSchema.SuggestedValues, new object[] {}); }
		}
		/// <summary>Returns the value that should be used as a default for the field. Might return null.</summary>
		public object DefaultValue
		{
			// No default is given, so this can be null.
			get { return DataObject.GetData<object>(Schema.MetaSchema.DefaultValue); }
		}
        public Type FieldType
        {
            get { return DataObject.GetData<Type>(Schema.MetaSchema.FieldType); }
        }
        public DataType FieldTypeFormat
        {
            get { return DataObject.GetData<DataType>(Schema.MetaSchema.FieldTypeFormat); }
        }
        public string FieldTypeName
		{
            // The text form of the stored format value, not of FieldType.
            get { return FieldTypeFormat.ToString(); }
		}
        internal string MappedName
        {
            get { return DataObject.GetData(Schema.MetaSchema.MappedName, String.Empty); }
        }
		/// <summary>Gets the <see cref="IDomainCollection"/> that is the owner of this item</summary>
		internal override IDomainCollection ParentCollection
		{
			// Meta objects are owned by the parent's collection of meta objects.
			get { return Parent.SearchCollection<DomainMeta>(); }
		}
		internal override System.Collections.ICollection ChildCollections
		{
			get
			{
				// Meta objects have no child collections, so an empty array is returned and
				// ResetChildCollections has nothing to clear.
				return new IDomainCollection[] {};
			}
		}
        protected override SchemaBase DomainSchema
        {
            get { return Schema.MetaSchema; }
        }
	
		#endregion

		#region DomainBase Members

		protected override void ResetChildCollections()
		{ }
		protected override void InitializeMappings()
		{
			base.InitializeMappings();
			// FieldType and FieldTypeFormat are not mapped here, unlike the other fields.
			PropertySchemaMappings.Add(Schema.MetaSchema.Name, "Name");
			PropertySchemaMappings.Add(Schema.MetaSchema.MappedName, "MappedName");
			PropertySchemaMappings.Add(Schema.MetaSchema.DisplayName, "DisplayName");
			PropertySchemaMappings.Add(Schema.MetaSchema.AllowedValues, "AllowedValues");
			PropertySchemaMappings.Add(Schema.MetaSchema.DefaultValue, "DefaultValue");
		}

		#endregion
	}
}
