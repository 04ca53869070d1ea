/*
 * Offers the schemata a driver ships. Each call to Create parses the stored XML text into a
 * SchemataRoot, wraps it in a source named after the schemata, and appends it to the list. The
 * constructor's first call gives the source that is both Default and Selected.
 */
using System.Collections;
using System.Collections.Generic;
using ScrumTable.Common;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Common.Config.Schema;
using ScrumTable.DL.Data.Schema.Serialization;

namespace ScrumTable.DL.Data.Generic.Config.Schema
{
    /// <summary>
    /// Offers the schemata a driver ships (handed over as XML text) to map its data.
    /// </summary>
    public class GenericDataSchemaSelector : IDataSchemaSelector
    {
        private readonly string _schemataXml;
        private readonly List<IDataSchemaSource> _sources = new List<IDataSchemaSource>();

        public GenericDataSchemaSelector(string schemataXml, IDataAssemblyInfo driverInfo)
        {
            PreCondition.AssertNotNullOrEmpty(schemataXml, "schemataXml");
            PreCondition.AssertNotNull(driverInfo, "driverInfo");

            _schemataXml = schemataXml;
            // Create appends to _sources, so Default is always the first entry when the sources
            // are enumerated.
            Default = Create();
            Selected = Default;
        }

        public IDataSchemaSource Selected { get; set; }

        public IDataSchemaSource Default { get; private set; }

        /// <summary>
        /// A new source of the shipped schemata.
        /// </summary>
        public IDataSchemaSource Create()
        {
            // The XML is parsed again on every call, so each source holds the result of its own
            // deserialization rather than sharing one with Default.
            IDataSchemaSource source = new DataSchemaSource(SchemataRoot.Deserialize(_schemataXml));
            _sources.Add(source);
            return source;
        }

        public IEnumerator<IDataSchemaSource> GetEnumerator()
        {
            return _sources.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class DataSchemaSource : IDataSchemaSource
        {
            internal DataSchemaSource(SchemataRoot schemata)
            {
                SourceData = schemata;
                Name = schemata.Name;
                // The list of legacy names is empty rather than null, so callers can enumerate it
                // without checking.
                LegacyNames = new string[0];
            }

            public string Name { get; private set; }

            public IEnumerable<string> LegacyNames { get; private set; }

            public SchemataRoot SourceData { get; private set; }
        }
    }
}
