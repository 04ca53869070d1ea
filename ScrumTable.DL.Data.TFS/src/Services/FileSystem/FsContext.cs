/*
 * Loads and saves one XML-serialized object per schema, and keeps each loaded object in memory
 * after its first use. GetData and SetData both go through RetrieveData. On the first request for
 * a schema, RetrieveData resolves a file path, deserializes that file and caches the result in a
 * DataBucket in _serializationData. Later requests return the cached bucket without touching the
 * disk. SetData then replaces the bucket's object and rewrites the file at the path the bucket
 * stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ScrumTable.Common;
using ScrumTable.Common.Logging;
using ScrumTable.DL.Data.TFS.Properties;
using ScrumTable.DL.Data.Schema;
using ScrumTable.Common.FileSystem;

namespace ScrumTable.DL.Data.TFS.Services.FileSystem {
    public class FsContext {
        internal class DataBucket {
            internal string Path { get; set; }
            internal object Data { get; set; }
        }
        private const string XmlDataExtension = "_Data.xml";
        private const string DataPathSchemaAttribute = "DataPath";

        /// <summary>
        /// Each schema gets one bucket, filled lazily, and entries are never removed, so this
        /// instance does not reread a file that changes on disk after its first load.
        /// </summary>
        private readonly IDictionary<SchemaBase, DataBucket> _serializationData = new Dictionary<SchemaBase, DataBucket>();

        public T GetData<T>(SchemaBase schema) where T : new() {
            PreCondition.AssertNotNull(schema, "schema");
            
            return (T)RetrieveData<T>(schema).Data;
        }
        
        public void SetData<T>(SchemaBase schema, T dataToStore) where T : new(){
            PreCondition.AssertNotNull(schema, "schema");
            PreCondition.AssertNotNull(dataToStore, "dataToStore");

            // Because SetData retrieves first, the first SetData for a schema still reads any
            // existing file before overwriting it, and this call also fixes the path the bucket
            // keeps.
            StoreData(RetrieveData<T>(schema), dataToStore);
        }

        private DataBucket RetrieveData<T>(SchemaBase schema) where T : new(){
            if (!_serializationData.ContainsKey(schema)) {

                var fullFilePath = GetPathFromSchema(schema);
                
                _serializationData[schema] = new DataBucket()
                {
                    Data = DeserializeFrom<T>(fullFilePath),
                    Path = fullFilePath
                };
            }

            return _serializationData[schema];
        }

        private string GetPathFromSchema(SchemaBase schema)
        {
            // A DataPath schema property is used only if its directory can be created; otherwise,
            // or without the property, the file goes to the data folder as the schema name plus
            // _Data.xml, so schema Board gives Board_Data.xml.
            if (schema.SchemaProperties.ContainsKey(DataPathSchemaAttribute))
            {
                var fullFilePath = schema.SchemaProperties[DataPathSchemaAttribute];

                if ( DirectoryUtil.TryCreate(Path.GetDirectoryName(fullFilePath)))
                    return fullFilePath;

            }

             return Path.Combine(DataFolderUtil.GetDataPath(), schema.SchemaName + XmlDataExtension);
        }

        private void StoreData<T>(DataBucket dataBucket, T toSet) {
            var directoryPath = Path.GetDirectoryName(dataBucket.Path);
            if (!Directory.Exists(directoryPath)) {
                Directory.CreateDirectory(directoryPath);
            }

            dataBucket.Data = toSet;

            SerializeTo(dataBucket.Path, toSet);
        }

        private void SerializeTo<T>(string storagePath, T toSerialize) {
            if (!File.Exists(storagePath)) {
                using (var fileStream = new FileStream(storagePath, FileMode.Create, FileAccess.Write, FileShare.Write)) {
                    CreateSerializer<T>().Serialize(fileStream, toSerialize);
                }
            } else {
                using (var fileStream = new FileStream(storagePath, FileMode.Truncate, FileAccess.Write, FileShare.Write)) {
                    CreateSerializer<T>().Serialize(fileStream, toSerialize);
                }
            }
        }

        private T DeserializeFrom<T>( string storagePath) where T : new(){
           // Only deserialization errors are caught and logged; an error while opening the file
           // propagates to the caller.
           if (File.Exists(storagePath)) {
                using (var fileStream = new FileStream(storagePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    try {
                        return (T)CreateSerializer<T>().Deserialize(fileStream);
                    } catch(Exception e) {
                        Logger<FsContext>.Error(string.Format(Resources.ExcRsCtxFileReadError, storagePath), e);
                    }
                }
            }

           // A missing or unreadable file yields default(T) when that is non-null, for example 0
           // for int, and otherwise a fresh new T(), for example an empty list.
           return default(T) != null ? default(T) : new T();
        }

        private XmlSerializer CreateSerializer<T>() {
            return new XmlSerializer(typeof (T));
        }
    }
}
