namespace ScrumTable.DL.Data.TFS.Services.FileSystem
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    using ScrumTable.Common;
    using ScrumTable.Common.FileSystem;
    using ScrumTable.Common.Logging;

    /// <summary>
    /// Provides file system based storage of schema data.
    /// </summary>
    public class FsContext
    {
        /// <summary>
        /// XmlDataExtension contains the   XmlDataExtension.
        /// </summary>
        private const string XmlDataExtension = "_Data.xml";

        /// <summary>
        /// DataPathSchemaAttribute contains the   DataPathSchemaAttribute.
        /// </summary>
        private const string DataPathSchemaAttribute = "DataPath";

        /// <summary>
        /// serializationData contains the serializationData.
        /// </summary>
        private readonly IDictionary<Schema.SchemaBase, DataBucket> _serializationData = new Dictionary<Schema.SchemaBase, DataBucket>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FsContext"/> class.
        /// </summary>
        public FsContext()
        {
        }

        /// <summary>
        /// Gets data from file.
        /// </summary>
        /// <typeparam name="T">
        /// Of type.
        /// </typeparam>
        /// <param name="schema">
        /// The schema.
        /// </param>
        /// <returns>
        /// The data of expected type.
        /// </returns>
        public T GetData<T>(Schema.SchemaBase schema)
            where T : new()
        {
            PreCondition.AssertNotNull(schema, "schema");

            // The cast relies on the bucket having been filled for the same T; asking for another
            // type of a cached schema throws InvalidCastException.
            return (T)this.RetrieveData<T>(schema).Data;
        }

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <typeparam name="T">
        /// Of type.
        /// </typeparam>
        /// <param name="schema">
        /// The schema.
        /// </param>
        /// <param name="dataToStore">
        /// The data to store.
        /// </param>
        public void SetData<T>(Schema.SchemaBase schema, T dataToStore)
            where T : new()
        {
            PreCondition.AssertNotNull(schema, "schema");
            PreCondition.AssertNotNull(dataToStore, "dataToStore");

            // The bucket is loaded first so that its path is known; loading also caches the old
            // content before it is replaced.
            this.StoreData<T>(this.RetrieveData<T>(schema), dataToStore);
        }

        /// <summary>
        /// Retrieves the data.
        /// </summary>
        /// <typeparam name="T">
        /// Of type.
        /// </typeparam>
        /// <param name="schema">
        /// The schema.
        /// </param>
        /// <returns>
        /// The FsContext.DataBucket.
        /// </returns>
        private DataBucket RetrieveData<T>(Schema.SchemaBase schema)
            where T : new()
        {
            // Each schema is read from disk only once per context; later reads return the cached
            // object even if the file changes.
            if (!this._serializationData.ContainsKey(schema))
            {
                string storagePath = GetPathFromSchema(schema);
                this._serializationData[schema] = new DataBucket
                    {
                        Data = this.DeserializeFrom<T>(storagePath),
                        Path = storagePath
                    };
            }

            return this._serializationData[schema];
        }

        /// <summary>
        /// Gets the path from schema.
        /// </summary>
        /// <param name="schema">
        /// The schema.
        /// </param>
        /// <returns>
        /// The gets the path from schema.
        /// </returns>
        private string GetPathFromSchema(Schema.SchemaBase schema)
        {
            // A DataPath schema property wins only if its directory exists or can be created;
            // otherwise the default data folder is used.
            if (schema.SchemaProperties.ContainsKey(DataPathSchemaAttribute))
            {
                string dataPath = schema.SchemaProperties[DataPathSchemaAttribute];
                if (DirectoryUtil.TryCreate(Path.GetDirectoryName(dataPath)))
                {
                    return dataPath;
                }
            }

            // The default file name is the schema name plus "_Data.xml", e.g. "Sprint" becomes
            // "Sprint_Data.xml".
            return Path.Combine(DataFolderUtil.GetDataPath(), schema.SchemaName + XmlDataExtension);
        }

        /// <summary>
        /// Stores the data.
        /// </summary>
        /// <param name="dataBucket">
        /// The data bucket.
        /// </param>
        /// <param name="toSet">
        /// The to set.
        /// </param>
        private void StoreData<T>(DataBucket dataBucket, T toSet)
        {
            // migrated content is now available / existing folders have to be created.
            string directory = Path.GetDirectoryName(dataBucket.Path);
            // The directory is checked again because it may have been removed after the path was
            // chosen.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The cache is updated before writing, so a failed write leaves memory newer than the
            // file.
            dataBucket.Data = toSet;
            this.SerializeTo(dataBucket.Path, toSet);
        }

        /// <summary>
        /// Saves the given data to the given storage path.
        /// </summary>
        /// <typeparam name="T">
        /// Type of data to save.
        /// </typeparam>
        /// <param name="storagePath">
        /// The storage path.
        /// </param>
        /// <param name="toSerialize">
        /// The Data to save.
        /// </param>
        private void SerializeTo<T>(string storagePath, T toSerialize)
        {
            // An existing file is truncated instead of recreated, so shorter XML leaves no old
            // bytes behind.
            if (!File.Exists(storagePath))
            {
                using (var file = new FileStream(storagePath, FileMode.Create, FileAccess.Write, FileShare.Write))
                {
                    this.CreateSerializer<T>().Serialize(file, toSerialize);
                }
            }
            else
            {
                using (var file = new FileStream(storagePath, FileMode.Truncate, FileAccess.Write, FileShare.Write))
                {
                    this.CreateSerializer<T>().Serialize(file, toSerialize);
                }
            }
        }

        /// <summary>
        /// Loads data from file.
        /// </summary>
        /// <typeparam name="T">
        /// Of type.
        /// </typeparam>
        /// <param name="storagePath">
        /// The storage path.
        /// </param>
        /// <returns>
        /// The deserialized data object.
        /// </returns>
        private T DeserializeFrom<T>(string storagePath)
            where T : new()
        {
            if (File.Exists(storagePath))
            {
                using (var file = new FileStream(storagePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    try
                    {
                        // A corrupt or incompatible file is logged and treated like a missing one;
                        // the caller receives an empty instance, not an exception.
                        return (T)this.CreateSerializer<T>().Deserialize(file);
                    }
                    catch (Exception ex)
                    {
                        Logger<FsContext>.Error(string.Format(Properties.Resources.ExcRsCtxFileReadError, storagePath), ex);
                    }
                }
            }

            // Value types get default(T), reference types a fresh instance, so GetData never
            // returns null for a class type.
            if (typeof(T).IsValueType)
            {
                return default(T);
            }

            return new T();

        }

        /// <summary>
        /// Creates a serializer for the given data type.
        /// </summary>
        /// <typeparam name="T">
        /// Data type to create.
        /// </typeparam>
        /// <returns>
        /// The XmlSerializer.
        /// </returns>
        private XmlSerializer CreateSerializer<T>()
        {
            return new XmlSerializer(typeof(T));
        }

        /// <summary>
        /// Holds the storage path and the data of a schema.
        /// </summary>
        internal class DataBucket
        {
            /// <summary>
            /// Gets or sets Path.
            /// </summary>
            internal string Path { get; set; }

            /// <summary>
            /// Gets or sets Data.
            /// </summary>
            internal object Data { get; set; }
        }
    }
}
