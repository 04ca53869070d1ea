/*
 * Converts between data files and the DataStorage tree. Deserialize reads a file directly with
 * XmlSerializer. Serialize walks the element schemata in a fixed parent-first order and asks the
 * storage for each schema's objects, grouped by parent id chain. It hangs each written DataObject
 * under the one its parent chain already produced and records every new chain, so objects of later
 * schemata can find their parents. Each value goes through DataValue.SetData together with the
 * resolver and a file path in the data file's folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.FileSystem;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;

namespace ScrumTable.DL.Data.Common.Serialization
{
    /// <summary>
    /// Reads a data file into a DataStorage, and writes the data of a data context to a data
    /// file: each stored object below the object its parent id chain leads to.
    /// </summary>
    public class DataStorageSerializer
    {
        private readonly ScrumTableV1Schema _schema;

        public DataStorageSerializer(ScrumTableV1Schema schema)
        {
            PreCondition.AssertNotNull(schema, "schema");
            _schema = schema;
        }

        public DataStorage Deserialize(string filePath)
        {
            PreCondition.AssertNotNullOrEmpty(filePath, "filePath");

            // FileShare.Read lets other readers open the file while it is being read.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (DataStorage)new XmlSerializer(typeof(DataStorage)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes the objects of the stored schemata, parents before children. Linked files
        /// (absolute uris) are handed to the resolver, which copies them beside the data file.
        /// </summary>
        public void Serialize(string filePath, IDataStorage storage, IDataResolver resolver)
        {
            PreCondition.AssertNotNullOrEmpty(filePath, "filePath");
            PreCondition.AssertNotNull(storage, "storage");
            PreCondition.AssertNotNull(resolver, "resolver");

            DataStorage toWrite = new DataStorage();
            IDictionary<ValueChain<string>, DataObject> written = new Dictionary<ValueChain<string>, DataObject>();
            // Taking the full path first makes the folder absolute even when filePath is relative.
            string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));

            foreach (SchemaBase schema in GetStoredSchemata())
            {
                foreach (KeyValuePair<ValueChain<string>, ICollection<IDataObject>> level in storage[schema.SchemaName].GetAll())
                {
                    DataObject parent;
                    // An empty key chain means the objects have no parent, so they go into the
                    // top-level list.
                    List<DataAccessObject> parentList = (level.Key.Count == 0)
                        ? toWrite.DataAccessObjects
                        : (written.TryGetValue(level.Key, out parent) ? parent.DataAccessObjects : null);
                    if (parentList == null)
                    {
                        // Objects whose parent chain was never written, for instance because the
                        // parent's schema is not stored, are left out of the file.
                        continue;
                    }

                    // Groups under the same parent share one DataAccessObject per schema name, so
                    // a second group does not add a new one.
                    DataAccessObject dataAccessObject = parentList.Find(dao => dao.Name == schema.SchemaName);
                    if (dataAccessObject == null)
                    {
                        dataAccessObject = new DataAccessObject { Name = schema.SchemaName };
                        parentList.Add(dataAccessObject);
                    }

                    foreach (IDataObject dataObject in level.Value)
                    {
                        DataObject toStore = new DataObject { Id = dataObject.Id };
                        foreach (KeyValuePair<string, object> value in dataObject.ExportState().State)
                        {
                            DataValue dataValue = new DataValue { Name = value.Key };
                            // The path joins schema name, object id and value name with no
                            // separator: schema Task, id 7 and value Description give
                            // folder\Task7Description.
                            dataValue.SetData(value.Value, Path.Combine(folder, schema.SchemaName + dataObject.Id + value.Key), resolver);
                            toStore.DataValues.Add(dataValue);
                        }
                        dataAccessObject.DataObjects.Add(toStore);
                        // The key is the parent chain extended by this id, which is the chain
                        // child objects report as their parent.
                        written[new ValueChain<string>(level.Key, dataObject.Id)] = toStore;
                    }
                }
            }

            using (FileStream stream = filePath.OpenNewForWriting())
            {
                new XmlSerializer(typeof(DataStorage)).Serialize(stream, toWrite);
            }
        }

        private IEnumerable<SchemaBase> GetStoredSchemata()
        {
            // The order matters because objects are only placed under parents that are already
            // written; Type, Transition and Meta are not listed, so their objects are never
            // written.
            return new SchemaBase[]
                {
                    _schema.ProjectSchema, _schema.TeamSchema, _schema.MemberSchema, _schema.ReportSchema,
                    _schema.IterationSchema, _schema.UserStorySchema, _schema.TaskSchema, _schema.BugSchema,
                    _schema.AttachmentSchema
                };
        }
    }
}
