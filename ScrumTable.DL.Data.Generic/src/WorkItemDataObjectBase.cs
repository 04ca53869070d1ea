/*
 * Base for data objects backed by a CacheWorkItem. At construction it maps every custom schema of
 * the object's schema to generic accessors keyed by the mapped backend name, then subscribes to
 * the work item's change events so the base class can re-raise them under schema names; the
 * subscriptions are removed when managed resources are released. Value and allowed-value checks
 * prefer the work item type's field definition where one exists.
 */
using System;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Generic.Properties;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Generic
{
    internal abstract class WorkItemDataObjectBase<T> : DataObjectBase<T, CacheWorkItem> where T : SchemaBase
    {
        #region properties
        internal CacheWorkItem WorkItem { get; private set; }
        protected override CacheWorkItem Element
        {
            get { return WorkItem; }
        }
        #endregion properties

        #region con-/destructors
        protected WorkItemDataObjectBase(DataAccessObjectBase parent, CacheWorkItem workItem) : base(parent)
        {
            PreCondition.AssertNotNull(workItem, "workItem");

            // Each custom schema gets the same generic getter and setter, which read and write the
            // work item by SchemaMappedName.
            foreach (var schema in Schema.Schemata)
            {
                if (schema.IsCustomSchema)
                {
                    NameSchemaMappings.Add(schema, GetUserDefinedValue, SetUserDefinedValue);
                }
            }

            // Subscribing here lets OnDataPropertyChanged and OnDataPropertyChanging translate
            // work item property names into schema names for this object's listeners.
            WorkItem = workItem;
            WorkItem.PropertyChanged += OnDataPropertyChanged;
            WorkItem.PropertyChanging += OnDataPropertyChanging;
        }
        #endregion con-/destructors

        #region methods
        /// <summary>
        /// Unsubscribes so a released object stops receiving and forwarding work item events.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();

            WorkItem.PropertyChanging -= OnDataPropertyChanging;
            WorkItem.PropertyChanged -= OnDataPropertyChanged;
        }
        #endregion methods

        #region private methods
        private object GetUserDefinedValue(SchemaBase schema)
        {
            return WorkItem[schema.SchemaMappedName];
        }
        private void SetUserDefinedValue(SchemaBase schema, object toSet)
        {
            WorkItem[schema.SchemaMappedName] = toSet;
        }
        #endregion private methods

        #region protected methods
        protected override void CheckValueType(SchemaBase schemaField, object value)
        {
            if (value == null)
            {
                return;
            }

            // Looks up the backend field definition for this schema by mapped name; it may be
            // null.
            CacheFieldDefinition definition = WorkItem.Type.TryGetFieldByBackEndId(schemaField.SchemaMappedName);
            // Non-custom schemata, and fields without a definition, are checked against the
            // schema's declared type; only custom fields use the backend field type.
            if (definition == null || ! schemaField.IsCustomSchema)
            {
                base.CheckValueType(schemaField, value);
                return;
            }

            if (! definition.FieldType.IsAssignableFrom(value.GetType()))
            {
                throw new ArgumentException(string.Format(Resources.ExcDataObjArgTypeInvalid, schemaField.SchemaName, schemaField.SchemaType.FullName), "value");
            }
        }

        protected override void CheckAllowedValues(SchemaBase schemaField, object value)
        {
            // A null value skips every allowed-value check here, even when the schema or field
            // lists allowed values.
            if (value == null)
            {
                return;
            }

            CacheFieldDefinition definition = WorkItem.Type.TryGetFieldByBackEndId(schemaField.SchemaMappedName);
            // Reference schemata and fields without a definition fall back to the schema's own
            // allowed values.
            if (definition == null || schemaField.IsSchemaReference)
            {
                base.CheckAllowedValues(schemaField, value);
                return;
            }

            // A field without allowed values accepts any non-null value.
            if (definition.HasAllowedValues && !definition.AllowedValues.Contains(value))
            {
                throw new ArgumentException(string.Format(Resources.ExcDataObjArgValueInvalid, value, schemaField.SchemaName), "value");
            }
        }
        #endregion protected methods
    }
}
