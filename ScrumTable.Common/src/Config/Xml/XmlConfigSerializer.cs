/*
 * Writes a config section type to a file with XmlSerializer and reads it back from a file or a
 * string. Both read paths go through PostProcessDeserializedData, which calls EnsureDataLoaded on
 * XmlConfigSectionBase instances before the typed result is returned.
 */
using System.IO;
using System.Xml.Serialization;
using ScrumTable.Common.FileSystem;

namespace ScrumTable.Common.Config.Xml
{
    public class XmlConfigSerializer<T> where T : IXmlConfigSection, new()
    {
        public void SerializeFile(string storagePath, T toStore)
        {
            PreCondition.AssertNotNullOrEmpty(storagePath, "storagePath");

            // The using block closes the file even when Serialize throws.
            using (FileStream toStream = storagePath.OpenNewForWriting())
            {
                CreateSerializer().Serialize(toStream, toStore);
            }
        }

        public T DeserializeFile(string storagePath)
        {
            PreCondition.AssertNotNullOrEmpty(storagePath, "storagePath");

            // FileShare.Read lets other readers open the file at the same time but keeps writers
            // out while it is read.
            using (FileStream fromStream = new FileStream(storagePath, FileMode.Open, FileAccess.Read,
                                                           FileShare.Read))
            {
                return PostProcessDeserializedData(CreateSerializer().Deserialize(fromStream));
            }
        }

        public T Deserialize(string dataToDeserialize)
        {
            PreCondition.AssertNotNullOrEmpty(dataToDeserialize, "dataToDeserialize");

            using (StringReader fromString = new StringReader(dataToDeserialize))
            {
                return PostProcessDeserializedData(CreateSerializer().Deserialize(fromString));
            }
        }

        private T PostProcessDeserializedData(object deserializedObjectModel)
        {
            // A section not derived from XmlConfigSectionBase skips the load step and is returned
            // exactly as deserialized.
            XmlConfigSectionBase deserializedData = deserializedObjectModel as XmlConfigSectionBase;

            if (deserializedData != null)
            {
                deserializedData.EnsureDataLoaded();
            }

            return (T)deserializedObjectModel;
        }

        private XmlSerializer CreateSerializer()
        {
            // A new serializer is built on every call, so nothing is cached between calls.
            return new XmlSerializer(typeof(T));
        }
    }
}
