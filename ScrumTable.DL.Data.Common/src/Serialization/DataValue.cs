/*
 * A named value that serializes itself to XML. Writing outputs the Name attribute and the string
 * form of the data given to SetData, where absolute URIs are first stored locally through an
 * IDataResolver. Reading keeps the element text as a string until GetData converts it to the
 * requested type.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using ScrumTable.Common;

namespace ScrumTable.DL.Data.Common.Serialization
{
	[XmlRoot("DataValue")]
	public class DataValue : IXmlSerializable
	{
		#region Private Const

		private const string NameAttribute = "Name";

		#endregion

		#region Private Fields

        /// <summary>
        /// The read and write sides are kept apart. WriteXml uses only data set through SetData, so
        /// a value that was only deserialized is written back with just its Name.
        /// </summary>
        private object _elementDataToWrite;
        private string _elementDataToRead;

		#endregion

		#region Properties

		[XmlIgnore]
		public string Name { get; set; }

		#endregion

		#region Constructor

		public DataValue() {}

		#endregion

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema() { return null; }

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// Remembers the outer tag so the reader moves past its end element only when the value
			// sits directly inside it.
			string outerTag = reader.Name;

			Name = reader[NameAttribute];

			reader.Read();

			if (reader.HasValue)
				_elementDataToRead = reader.ReadString();

			if (reader.NodeType == XmlNodeType.EndElement && reader.Name == outerTag)
				reader.Read();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString(NameAttribute, Name);

			if (_elementDataToWrite != null)
				writer.WriteValue(_elementDataToWrite);
		}
		
		#endregion

		#region API

		public object GetData(Type toConvert)
		{
			return ObjectUtil.ConvertFromString(_elementDataToRead, toConvert);
		}

		internal void SetData(object data, string recommendedPath, IDataResolver resolver)
		{
            // The first delegate selects Uri values, and the second replaces each with the
            // resolver's stored location as a string.
            _elementDataToWrite = ObjectUtil.ConvertToString(data,
                delegate(object o) { return o is Uri && ((Uri)data).IsAbsoluteUri; },
                delegate(object o) { return resolver.ResolveTo(recommendedPath, (Uri)o).ToString(); } );
		}

		#endregion
	}
}
