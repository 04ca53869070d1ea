using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.EventHandling;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Generic.Properties;
using ScrumTable.DL.Data.Generic.Cache;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Generic
{
    /// <summary>
    /// Baseclass for <see cref="IDataObject"/> implementations.
    /// </summary>
    /// <typeparam name="TSchema">Type of underlying schema to be associated with.</typeparam>
    /// <typeparam name="TElement">Type of underlying cache element to be associated with.</typeparam>
    internal abstract class DataObjectBase<TSchema, TElement> : DisposeBase, IDataObject
        where TSchema : SchemaBase
        where TElement : CacheElementBase
    {
        #region fields
        /// <summary>
        /// <see cref="IDataObject"/> wrappers for integrated schemata.
        /// </summary>
        protected readonly SchemaMapper NameSchemaMappings = new SchemaMapper();
        /// <summary>
        /// Cache element property names that are passed on as change notifications under the same
        /// name, because they have no schema field.
        /// </summary>
        private readonly IDictionary<string, string> NamePropertyMappings = new Dictionary<string, string> { { "BackEndId", "BackEndId" }, { "IsSynchronized", "IsSynchronized" } };

        private readonly DataAccessObjectBase _parent;

        private readonly FastSmartWeakEvent<PropertyChangedEventHandler> _pptyChangedEvents = new FastSmartWeakEvent<PropertyChangedEventHandler>();
        private readonly FastSmartWeakEvent<PropertyChangingEventHandler> _pptyChangingEvents = new FastSmartWeakEvent<PropertyChangingEventHandler>();
        #endregion fields

        #region properties
        #region public
        /// <summary>
        /// Id and the properties below read through Element on every access, so they always reflect
        /// the current cache element rather than a copy.
        /// </summary>
        public string Id
        {
            get { CacheElementBase element = Element; return element.UniqueId; }
        }
        public string BackEndId
        {
            get { CacheElementBase element = Element; return element.BackEndId; }
        }
        /// <summary>
        /// Determines whether the <see cref="IDataObject"/> is synchtonized with the backend.
        /// </summary>
        public bool IsSynchronized
        {
            get { CacheElementBase element = Element; return element.IsSynchronized; }
        }
        public virtual double OrderIndex
        {
            get { CacheElementBase element = Element; return element.OrderIndex; }
        }
        public SchemaBase Schema
        {
            get { return TypedSchema; }
        }
        /// <summary>
        /// Reads and writes a field by schema name. Only fields registered in NameSchemaMappings
        /// are reachable; a field with no getter or no setter throws InvalidOperationException.
        /// </summary>
        public virtual object this[string name]
        {
            get
            {
                // The name is resolved to a schema field first; the exception for an unknown name
                // comes from the schema indexer, not from this class.
                SchemaBase schemaField = Schema[name];
                if (! NameSchemaMappings.ContainsSchema(schemaField))
                {
                    throw new ArgumentException(string.Format(Resources.ExcDataObjArgNotInSchema, name), "name");
                }
                if (NameSchemaMappings.GetGetMethod(schemaField) == null)
                {
                    throw new InvalidOperationException(Resources.ExcDataObjArgGetNotSupported);
                }
                return NameSchemaMappings.GetGetMethod(schemaField)(schemaField);
            }
            set
            {
                SchemaBase schemaField = Schema[name];
                if (! NameSchemaMappings.ContainsSchema(schemaField))
                {
                    throw new ArgumentException(string.Format(Resources.ExcDataObjArgTypeInvalid, name, schemaField.SchemaType.FullName), "name");
                }
                if (NameSchemaMappings.GetSetMethod(schemaField) == null)
                {
                    throw new InvalidOperationException(Resources.ExcDataObjArgSetNotSupported);
                }

                // All checks run before the setter, so a rejected value leaves the element
                // unchanged. Checks are virtual, so derived classes can relax or replace the type
                // and allowed-value rules.
                CheckIsReadOnly(schemaField);
                CheckValueType(schemaField, value);
                CheckAllowedValues(schemaField, value);
                CheckMaxLength(schemaField, value);

                NameSchemaMappings.GetSetMethod(schemaField)(schemaField, value);
            }
        }
        #endregion public

        #region protected
        protected abstract TSchema TypedSchema { get; }
        protected abstract TElement Element { get; }

        protected ScrumTableV1Schema ScrumTableSchema
        {
            get { return (_parent.Context.Schema); }
        }
        #endregion protected
        #endregion properties

        #region con-/destructors
        internal DataObjectBase(DataAccessObjectBase parent)
        {
            PreCondition.AssertNotNull(parent, "parent");

            _parent = parent;
        }
        #endregion con-/destructors

        #region methods
        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), Id);
        }
        public override int GetHashCode()
        {
            // Hashing uses only Id, so two wrappers around the same cache element hash the same.
            return Id.GetHashCode();
        }
        #region IDataObject Members
        /// <summary>
        /// Gets the attribute values of this <see cref="IDataObject"/>.
        /// </summary>
        /// <returns>Current attribute values</returns>
        public IDataObjectState ExportState()
        {
            return new DataObjectStateLoader().LoadStateFrom(this);
        }
        /// <summary>
        /// Gets selected attribute values of this <see cref="IDataObject"/>.
        /// </summary>
        /// <param name="valueNames">Name of values</param>
        /// <returns>Current attribute values</returns>
        public IDataObjectState ExportState(params string[] valueNames)
        {
            // A null array means "export everything", not "export nothing"; an empty array goes to
            // the selective overload.
            if (valueNames == null)
            {
                return ExportState();
            }
            else
            {
                return new DataObjectStateLoader().LoadStateFrom(this, valueNames);
            }
        }
        /// <summary>
        /// Sets the attribute values of this <see cref="IDataObject"/>
        /// </summary>
        /// <param name="toImport">attribute values to save.</param>
        /// <param name="beforeValueSet">Method to execute directly before setting an attribute value.</param>
        /// <param name="afterValueSet">Method to execute directly after setting an attribute value.</param>
        public void ImportState(IDataObjectState toImport, Action<SchemaBase> beforeValueSet, Action<SchemaBase> afterValueSet)
        {
            PreCondition.AssertNotNull(toImport, "toImport");
            PreCondition.AssertNotNull(beforeValueSet, "beforeValueSet");
            PreCondition.AssertNotNull(afterValueSet, "afterValueSet");

            new DataObjectStateLoader().SaveStateTo(this, toImport, beforeValueSet, afterValueSet);
        }
        /// <summary>
        /// Sets the attribute values of this <see cref="IDataObject"/>
        /// </summary>
        /// <param name="toImport">attribute values to save.</param>
        public void ImportState(IDataObjectState toImport)
        {
            PreCondition.AssertNotNull(toImport, "toImport");

            new DataObjectStateLoader().SaveStateTo(this, toImport);
        }
        #endregion IDataObject Members
        /// <summary>
        /// Sets a given value for a given named attribute value.
        /// Prevents unnecessary writes if the value does not differ from the current one.
        /// </summary>
        /// <remarks>Message handling is suppressed while writing.</remarks>
        /// <param name="name">Name of value</param>
        /// <param name="newValue">New value</param>
        /// <param name="beforeWriting">Method to execute directly before setting an attribute value.</param>
        /// <param name="afterWriting">Method to execute directly after setting an attribute value.</param>
        public void SetData(string name, object newValue, Action beforeWriting, Action afterWriting)
        {
            // Compares before writing so an equal value triggers no write, no callbacks and no
            // change events. Equality is checked both ways because Equals may not be symmetric
            // between boxed types, for example 1 and 1.0.
            PreCondition.AssertNotNull(name, "name");

            object currentValue = this[name];
            // Reference equality also covers both values being null.
            if (currentValue == newValue) return;
            if (newValue != null && newValue.Equals(currentValue)) return;
            if (currentValue != null && currentValue.Equals(newValue)) return;

            // beforeWriting and afterWriting run only when a write actually happens. If the setter
            // throws, afterWriting is skipped.
            if (beforeWriting != null) beforeWriting();
            this[name] = newValue;
            if (afterWriting != null) afterWriting();
        }
        /// <summary>
        /// Sets a given value for a given named attribute value.
        /// Additional checks if the given new value is not null are performed.
        /// </summary>
        /// <param name="name">Name of value</param>
        /// <param name="newValue">New value</param>
        /// <param name="beforeWriting">Method to execute directly before setting an attribute value.</param>
        /// <param name="afterWriting">Method to execute directly after setting an attribute value.</param>
        public void SetDataNotNull(string name, object newValue, Action beforeWriting, Action afterWriting)
        {
            PreCondition.AssertNotNull(name, "name");
            PreCondition.AssertNotNull(newValue, "newValue");

            SetData(name, newValue, beforeWriting, afterWriting);
        }
        /// <summary>
        /// Gets the value of a named value.
        /// </summary>
        /// <remarks>
        /// If the underlying value is DBNull a given default value is returned instead.
        /// Ensures that the given value type matches the value's type.
        /// </remarks>
        /// <typeparam name="T">Type of value</typeparam>
        /// <param name="name">Value name</param>
        /// <returns>Value</returns>
        public T GetData<T>(string name)
        {
            return GetData<T>(name, default(T));
        }
        /// <summary>
        /// Gets the value of a named value.
        /// </summary>
        /// <remarks>
        /// If the underlying value is DBNull or null a given default value is returned instead.
        /// Ensures that the given value type matches the value's type.
        /// </remarks>
        /// <typeparam name="T">Type of value</typeparam>
        /// <param name="name">Value name</param>
        /// <param name="defaultValue">Value returned if the underlying value is DBNull or null</param>
        /// <returns>Value</returns>
        public T GetData<T>(string name, T defaultValue)
        {
            PreCondition.AssertNotNull(name, "name");

            // The indexer is read twice, so a value changing in between could still yield null.
            // The cast throws InvalidCastException when T does not match the stored type.
            if (this[name] == null) return defaultValue;

            return (T)this[name];
        }
        /// <summary>
        /// Gets the value of a named value.
        /// </summary>
        /// <remarks>If the underlying value is DBNull or null the converter has to handle it accordingly.</remarks>
        /// <typeparam name="T">Type of value</typeparam>
        /// <param name="name">Value name</param>
        /// <param name="converter">Converter to cast the given object</param>
        /// <returns>Value</returns>
        public T GetData<T>(string name, Func<object, T> converter)
        {
            return GetData(name, converter, default(T));
        }
        /// <summary>
        /// Gets the value of a named value.
        /// </summary>
        /// <remarks>If the underlying value is DBNull or null the converter has to handle it accordingly.</remarks>
        /// <typeparam name="T">Type of value</typeparam>
        /// <param name="name">Value name</param>
        /// <param name="converter">Converter to cast the given object</param>
        /// <param name="defaultValue">Value to return if converter can't parse value</param>
        /// <returns>Value</returns>
        public T GetData<T>(string name, Func<object, T> converter, T defaultValue)
        {
            PreCondition.AssertNotNull(name, "name");
            PreCondition.AssertNotNull(converter, "converter");

            // The converter is never called for a null value; defaultValue is returned instead.
            if (this[name] == null) return defaultValue;

            return converter(this[name]);
        }
        #endregion methods

        #region protected methods
        /// <summary>
        /// Raises an EventHandler for the <see cref="INotifyPropertyChanged.PropertyChanged"/> event.
        /// </summary>
        /// <param name="e"><see cref="PropertyChangedEventArgs"/></param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            _pptyChangedEvents.Raise(this, e);
        }
        /// <summary>
        /// Raises an EventHandler for the <see cref="INotifyPropertyChanging.PropertyChanging"/> event.
        /// </summary>
        /// <param name="e"><see cref="PropertyChangingEventArgs"/></param>
        protected virtual void OnPropertyChanging(PropertyChangingEventArgs e)
        {
            _pptyChangingEvents.Raise(this, e);
        }
        /// <summary>
        /// Method to bind to a <see cref="CacheElementBase"/> instance. The bound method converts 
        /// the given event arguments and raises an event for the current <see cref="DataObjectBase{TSchema,TElement}"/> instance.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e"><see cref="PropertyChangedEventArgs"/></param>
        protected void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Cache element property names are translated to schema names, so listeners see the
            // same names they use with the indexer. Properties that are in neither mapping raise
            // no event.
            if (NameSchemaMappings.ContainsDataObjectProperty(e.PropertyName))
            {
                OnPropertyChanged(new PropertyChangedEventArgs(NameSchemaMappings.GetSchema(e.PropertyName).SchemaName));
            }
            else if (NamePropertyMappings.ContainsKey(e.PropertyName))
            {
                OnPropertyChanged(new PropertyChangedEventArgs(NamePropertyMappings[e.PropertyName]));
            }
        }
        /// <summary>
        /// Method to bind to a <see cref="CacheElementBase"/> instance. The bound method converts 
        /// the given event arguments and raises an event for the current <see cref="DataObjectBase{TSchema,TElement}"/> instance.
        /// </summary>
        /// <param name="sender">Caller</param>
        /// <param name="e"><see cref="PropertyChangingEventArgs"/></param>
        protected void OnDataPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (NameSchemaMappings.ContainsDataObjectProperty(e.PropertyName))
            {
                OnPropertyChanging(new PropertyChangingEventArgs(NameSchemaMappings.GetSchema(e.PropertyName).SchemaName));
            }
            else if (NamePropertyMappings.ContainsKey(e.PropertyName))
            {
                OnPropertyChanging(new PropertyChangingEventArgs(NamePropertyMappings[e.PropertyName]));
            }
        }
        /// <summary>
        /// Checks if the given schema is read-only.
        /// </summary>
        /// <param name="schemaField">schema</param>
        protected virtual void CheckIsReadOnly(SchemaBase schemaField)
        {
            if (schemaField.IsSchemaElementReadOnly)
            {
                throw new InvalidOperationException(Resources.ExcDataObjArgSetNotSupported);
            }
        }
        /// <summary>
        /// Checks if the underlying value type matches the given <see cref="SchemaBase"/>.
        /// </summary>
        /// <exception cref="System.ArgumentException">Thrown if value's type does not match</exception>
        /// <param name="schemaField">schema</param>
        /// <param name="value">value</param>
        protected virtual void CheckValueType(SchemaBase schemaField, object value)
        {
            if (value == null) return;

            // Accepts any value whose type is the schema type or derived from it. Null always
            // passes here.
            if (! schemaField.SchemaType.IsAssignableFrom(value.GetType()))
            {
                throw new ArgumentException(string.Format(Resources.ExcDataObjArgTypeInvalid, schemaField.SchemaName, schemaField.SchemaType.FullName), "value");
            }
        }
        /// <summary>
        /// Checks thats the given value is an allowed one.
        /// </summary>
        /// <param name="schemaField">Field the value concerns</param>
        /// <param name="value">Value</param>
        protected virtual void CheckAllowedValues(SchemaBase schemaField, object value)
        {
            // An empty allowed-value list means any value is allowed. Null is rejected when the
            // list is non-empty and does not contain null.
            if (! schemaField.SchemaAllowedValues.IsEmpty() && ! schemaField.SchemaAllowedValues.Contains(value))
            {
                throw new ArgumentException(string.Format(Resources.ExcDataObjArgValueInvalid, value, schemaField.SchemaName), "value");
            }
        }
        /// <summary>
        /// Checks if the given value exceeds the length defined in the given schema.
        /// </summary>
        /// <param name="schemaField">Schema</param>
        /// <param name="value">Value</param>
        protected virtual void CheckMaxLength(SchemaBase schemaField, object value)
        {
            // Only strings are limited, and a max length of zero or less means no limit. For
            // example, with a max length of 10 an 11 character string throws.
            if (value is string && schemaField.SchemaMaxLength > 0 && ((string)value).Length > schemaField.SchemaMaxLength)
            {
                throw new InvalidOperationException(Resources.ExcDataObjArgSetToLong);
            }
        }
        #endregion protected methods

        #region event definitions
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _pptyChangedEvents.Add(value); }
            remove { _pptyChangedEvents.Remove(value); }
        }

        public event PropertyChangingEventHandler PropertyChanging
        {
            add { _pptyChangingEvents.Add(value); }
            remove { _pptyChangingEvents.Remove(value); }
        }
        #endregion event definitions
    }
}
