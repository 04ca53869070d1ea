using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ScrumTable.BL.DM.DataManagement.Logging;
using ScrumTable.BL.DM.DataManagement.Tracking.EditCommands;
using ScrumTable.BL.DM.Properties;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.BL.DM.DataManagement
{
    /// <summary>
    /// An object of the domain model (a project, a user story, a member, ...) over the data object
    /// that holds its values. Its place in the model is given by its parents: IdChain holds the
    /// ids from the project down to it. Changes of the values are announced under the names of
    /// the properties they are shown by, and edits made through SetDataWithUndoAction can be
    /// undone. The data layer's own change events (raised while it merges saved or newer data)
    /// are passed on the same way.
    /// </summary>
    public abstract class DomainBase : DisposeBase, INotifyPropertyChanged, INotifyPropertyChanging
    {
        private readonly DomainSchemaMapper _propertySchemaMappings = new DomainSchemaMapper();
        private IDomainContext _context;
        private IDataObject _dataObject;

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        public string Id
        {
            get { return DataObject.Id; }
        }

        public abstract string Name { get; set; }

        public string BackEndId
        {
            get { return DataObject.BackEndId; }
        }

        public bool IsSynchronized
        {
            get { return DataObject.IsSynchronized; }
        }

        public IDomainContext Context
        {
            get { return _context; }
        }

        public IDataObject DataObject
        {
            get
            {
                EnsureNotDisposed();
                return _dataObject;
            }
        }

        public DomainBase Parent { get; internal set; }

        /// <summary>
        /// The project this object belongs to.
        /// </summary>
        public Project ParentProject
        {
            get
            {
                DomainBase current = this;
                while (current != null && !(current is Project))
                {
                    current = current.Parent;
                }
                return (Project)current;
            }
        }

        /// <summary>
        /// The ids from the project down to this object.
        /// </summary>
        public ValueChain<string> IdChain
        {
            get { return new ValueChain<string>(ParentIdChain, Id); }
        }

        public ValueChain<string> ParentIdChain
        {
            get { return (Parent == null) ? new ValueChain<string>() : Parent.IdChain; }
        }

        /// <summary>
        /// The ids and types from the project down to this object.
        /// </summary>
        public ValueChain<Pair<string, Type>> TypedIdChain
        {
            get
            {
                ValueChain<Pair<string, Type>> parentChain = (Parent == null) ? new ValueChain<Pair<string, Type>>() : Parent.TypedIdChain;
                return new ValueChain<Pair<string, Type>>(parentChain, new Pair<string, Type>(Id, GetType()));
            }
        }

        /// <summary>
        /// The errors the back end gave the last time the changes of this object were saved.
        /// </summary>
        public IList<DomainSyncErrorInfo> SynchronizationErrors { get; internal set; }

        internal DomainContext ContextInternal
        {
            get { return (DomainContext)_context; }
        }

        internal abstract IDomainCollection ParentCollection { get; }

        internal abstract ICollection ChildCollections { get; }

        protected ScrumTableV1Schema Schema
        {
            get { return ContextInternal.Schema; }
        }

        protected abstract SchemaBase DomainSchema { get; }

        /// <summary>
        /// The properties the fields of the schema are shown by, and whether their edits can be
        /// undone.
        /// </summary>
        protected DomainSchemaMapper PropertySchemaMappings
        {
            get { return _propertySchemaMappings; }
        }

        /// <summary>
        /// Loads the child collections and their children.
        /// </summary>
        public void LoadChildData()
        {
            Logger<ActionLogger>.InfoFormat(Resources.LogActDmnBaseLoadDataSync);
            foreach (IDomainCollection collection in ChildCollections)
            {
                collection.LoadData(true);
            }
        }

        /// <summary>
        /// Announces that the changes of this object are complete.
        /// </summary>
        public void Save()
        {
            Logger<ActionLogger>.InfoFormat(Resources.LogActDmnBaseSave);
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", GetType().Name, IdChain);
        }

        internal static T CreateInstance<T>(IDomainContext context, IDataObject dataObject, DomainBase parent) where T : DomainBase, new()
        {
            PreCondition.AssertNotNull(context, "context");
            PreCondition.AssertNotNull(dataObject, "dataObject");

            T instance = new T();
            instance._context = context;
            instance._dataObject = dataObject;
            instance.Parent = parent;
            instance.SynchronizationErrors = new List<DomainSyncErrorInfo>();
            instance.InitializeMappings();
            dataObject.PropertyChanging += instance.OnDataObjectPropertyChanging;
            dataObject.PropertyChanged += instance.OnDataObjectPropertyChanged;
            return instance;
        }

        /// <summary>
        /// The child collection of this object that holds objects of the type T.
        /// </summary>
        internal IDomainCollection SearchCollection<T>() where T : DomainBase
        {
            return ChildCollections.Cast<IDomainCollection>().FirstOrDefault(collection => collection.ItemType == typeof(T));
        }

        internal void LoadChildDataAsyncDeep(AsyncCallback callback)
        {
            Logger<ActionLogger>.InfoFormat(Resources.LogActDmnBaseLoadDataASync);
            IDomainCollection[] collections = ChildCollections.Cast<IDomainCollection>().ToArray();
            int loaded = 0;
            if (collections.Length == 0)
            {
                callback(DataResult.Empty);
                return;
            }
            foreach (IDomainCollection collection in collections)
            {
                collection.LoadDataAsync(true, result =>
                    {
                        if (!result.IsCompleted || ++loaded == collections.Length)
                        {
                            callback(result);
                        }
                    });
            }
        }

        internal void FirePropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new DomainChangingEventArgs(this, propertyName));
            }
            ContextInternal.FireElementChanging(new DomainChangingEventArgs(this, propertyName));
        }

        internal void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new DomainChangedEventArgs(this, propertyName));
            }
            ContextInternal.FireElementChanged(new DomainChangedEventArgs(this, propertyName));
        }

        protected virtual void InitializeMappings()
        {
        }

        protected abstract void ResetChildCollections();

        /// <summary>
        /// Writes a value and announces the change; where its mapping allows, the edit can be
        /// undone.
        /// </summary>
        protected void SetDataWithUndoAction(SchemaBase schema, object value)
        {
            PreCondition.AssertNotNull(schema, "schema");

            string propertyName = PropertySchemaMappings.ContainsSchema(schema) ? PropertySchemaMappings[schema] : schema.SchemaName;
            IDataObjectState before = DataObject.ExportState(schema.SchemaName);
            object currentValue = DataObject[schema.SchemaName];
            DataObject.SetData(schema.SchemaName, value, () => FirePropertyChanging(propertyName), () => FirePropertyChanged(propertyName));
            if (PropertySchemaMappings.ContainsSchema(schema) && PropertySchemaMappings.CanUndo(schema, currentValue, value) && !Equals(currentValue, DataObject[schema.SchemaName]))
            {
                Context.UndoManager.AddEdit(new DomainObjectUndoEditCommand(
                    Name, TypedIdChain, before, DataObject.ExportState(schema.SchemaName), propertyName, schema.SchemaDisplayName));
            }
        }

        protected override void ReleaseManagedResources()
        {
            if (_dataObject != null)
            {
                _dataObject.PropertyChanging -= OnDataObjectPropertyChanging;
                _dataObject.PropertyChanged -= OnDataObjectPropertyChanged;
            }
            ResetChildCollections();
        }

        private void OnDataObjectPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (PropertySchemaMappings.ContainsSchema(e.PropertyName))
            {
                FirePropertyChanging(PropertySchemaMappings[e.PropertyName]);
            }
        }

        private void OnDataObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertySchemaMappings.ContainsSchema(e.PropertyName))
            {
                FirePropertyChanged(PropertySchemaMappings[e.PropertyName]);
            }
        }
    }
}
