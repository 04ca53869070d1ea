using System.Collections.Generic;
using System.Linq;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data.Schema;

namespace ScrumTable.DL.Data.Common.Serialization
{
    /// <summary>
    /// Numbers the objects of a stored data file in file order and finds each by its id chain
    /// (the ids from the root object down to it).
    /// </summary>
    public class DataObjectIndex<T>
    {
        private readonly List<DataObjectIndexEntry<T>> _entries = new List<DataObjectIndexEntry<T>>();
        private readonly Dictionary<ValueChain<string>, DataObjectIndexEntry<T>> _byIds = new Dictionary<ValueChain<string>, DataObjectIndexEntry<T>>();

        public DataObjectIndex(DataStorage storage)
        {
            PreCondition.AssertNotNull(storage, "storage");
            AddLevel(storage.DataAccessObjects, ValueChain<string>.Empty);
        }

        public DataObjectIndexEntry<T> this[ValueChain<string> rawDataObjectIds]
        {
            get { return _byIds[rawDataObjectIds]; }
        }

        public IEnumerable<DataObjectIndexEntry<T>> GetByDataAccessObject(SchemaBase schema)
        {
            return GetByDataAccessObjects(schema);
        }

        /// <summary>
        /// The entries of the objects stored under any of the given schemata, in file order.
        /// </summary>
        public IEnumerable<DataObjectIndexEntry<T>> GetByDataAccessObjects(params SchemaBase[] schemata)
        {
            PreCondition.AssertNotNull(schemata, "schemata");
            return _entries.Where(entry => schemata.Any(schema => schema.SchemaName == entry.RawParent.Name)).ToList();
        }

        private void AddLevel(IEnumerable<DataAccessObject> level, ValueChain<string> parentIds)
        {
            foreach (DataAccessObject dataAccessObject in level)
            {
                foreach (DataObject dataObject in dataAccessObject.DataObjects)
                {
                    ValueChain<string> ids = new ValueChain<string>(parentIds, dataObject.Id);
                    DataObjectIndexEntry<T> entry = new DataObjectIndexEntry<T>(_entries.Count, dataAccessObject, parentIds, dataObject, ids);
                    _entries.Add(entry);
                    _byIds[ids] = entry;
                    AddLevel(dataObject.DataAccessObjects, ids);
                }
            }
        }
    }
}
