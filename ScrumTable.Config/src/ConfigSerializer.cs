using System.IO;
using System.Xml.Serialization;
using ScrumTable.Common;
using ScrumTable.Common.FileSystem;

namespace ScrumTable.Config
{
    /// <summary>
    /// Reads a settings file from the user's copy, or from the default shipped beside the program
    /// where the user has none yet, and writes it to the user's copy.
    /// </summary>
    public class ConfigSerializer<T> where T : class, ISerializationMarker<T>, new()
    {
        private readonly string _path;
        private readonly string _pathUser;

        public ConfigSerializer(string path, string pathUser)
        {
            PreCondition.AssertNotNullOrEmpty(path, "path");
            PreCondition.AssertNotNullOrEmpty(pathUser, "pathUser");

            _path = path;
            _pathUser = pathUser;
        }

        /// <summary>
        /// The settings of the user's copy, else of the default, else new ones.
        /// </summary>
        public T Deserialize()
        {
            string path = File.Exists(_pathUser) ? _pathUser : _path;
            T result;
            if (File.Exists(path))
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    result = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            else
            {
                result = new T();
            }
            result.Serializer = this;
            return result;
        }

        public void Serialize(T toSerialize)
        {
            PreCondition.AssertNotNull(toSerialize, "toSerialize");

            DirectoryUtil.EnsureExists(Path.GetDirectoryName(Path.GetFullPath(_pathUser)));
            using (FileStream stream = _pathUser.OpenNewForWriting())
            {
                new XmlSerializer(typeof(T)).Serialize(stream, toSerialize);
            }
        }
    }
}
