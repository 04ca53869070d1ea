using System.Collections.Generic;
using System.Xml.Serialization;

namespace ScrumTable.DL.Data.Common.Serialization
{
    /// <summary>
    /// The data of a data file as it is stored: lists of objects per schema, each object with its
    /// values and the lists of its child objects.
    /// </summary>
    [XmlRoot("DataStorage")]
    public class DataStorage
    {
        public DataStorage()
        {
            DataAccessObjects = new List<DataAccessObject>();
        }

        [XmlElement("DataAccessObject")]
        public List<DataAccessObject> DataAccessObjects { get; set; }
    }

    /// <summary>
    /// The objects of one schema below one parent; Name is the schema's name.
    /// </summary>
    public class DataAccessObject
    {
        public DataAccessObject()
        {
            DataObjects = new List<DataObject>();
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement("DataObject")]
        public List<DataObject> DataObjects { get; set; }
    }

    /// <summary>
    /// One stored object: its id, its values by schema name, and its child objects.
    /// </summary>
    public class DataObject
    {
        public DataObject()
        {
            DataValues = new List<DataValue>();
            DataAccessObjects = new List<DataAccessObject>();
        }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlElement("DataValue")]
        public List<DataValue> DataValues { get; set; }

        [XmlElement("DataAccessObject")]
        public List<DataAccessObject> DataAccessObjects { get; set; }
    }
}
