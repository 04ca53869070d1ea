/*
 * Builds the list of driver configs a user can pick from. The XML text the driver ships becomes
 * the source named "Default", each .xml file in the driver's config folder becomes one more
 * source, and Default starts out selected. Subclasses supply CreateConfig, which turns XML text
 * into the driver's config type. Create adds a fresh copy of the shipped config with a file path
 * in the config folder. Calling Save on a source writes it to that path, while Default has no path
 * and cannot be saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ScrumTable.Common;
using ScrumTable.Common.Config.Xml;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Common.Config.Driver;
using ScrumTable.DL.Data.Generic.Properties;

namespace ScrumTable.DL.Data.Generic.Config.Driver
{
    /// <summary>
    /// Offers the driver config a driver ships (handed over as XML text) and the configs the user
    /// made from it, kept as files in the driver's config folder.
    /// </summary>
    public abstract class GenericDriverConfigSelectorBase<T> : IDriverConfigSelector where T : class, IDriverConfig, new()
    {
        private const string ConfigFileFilter = "*.xml";

        private readonly string _defaultConfigXml;
        private readonly IDataAssemblyInfo _driverInfo;
        private readonly List<IDriverConfigSource> _sources = new List<IDriverConfigSource>();

        protected GenericDriverConfigSelectorBase(string defaultConfigXml, IDataAssemblyInfo driverInfo)
        {
            PreCondition.AssertNotNullOrEmpty(defaultConfigXml, "defaultConfigXml");
            PreCondition.AssertNotNull(driverInfo, "driverInfo");

            _defaultConfigXml = defaultConfigXml;
            _driverInfo = driverInfo;
            // Default gets a null file path, so its CanSave is false and its Save throws.
            Default = new DriverConfigSource("Default", CreateConfig(defaultConfigXml), null);
            _sources.Add(Default);
            // Every file is read and parsed inside the constructor, so whatever CreateConfig
            // throws for a file ends the construction. The source name is the file name without
            // its extension, so "Sprint.xml" is listed as "Sprint".
            foreach (FileInfo configFile in new DirectoryInfo(driverInfo.ConfigFolderPath).GetFiles(ConfigFileFilter))
            {
                _sources.Add(new DriverConfigSource(Path.GetFileNameWithoutExtension(configFile.Name), CreateConfig(File.ReadAllText(configFile.FullName)), configFile.FullName));
            }
            Selected = Default;
        }

        public IDriverConfigSource Selected { get; set; }

        public IDriverConfigSource Default { get; private set; }

        /// <summary>
        /// A new config of the user, made from the shipped one; Save writes it to its file.
        /// </summary>
        public IDriverConfigSource Create()
        {
            // A new GUID as the name keeps the new file path from clashing with files already in
            // the folder. Nothing is written until Save is called, so a created source that is
            // never saved is not listed by the next selector built from the folder.
            string name = Guid.NewGuid().ToString();
            IDriverConfigSource source = new DriverConfigSource(name, CreateConfig(_defaultConfigXml), Path.Combine(_driverInfo.ConfigFolderPath, name + ".xml"));
            _sources.Add(source);
            return source;
        }

        public IEnumerator<IDriverConfigSource> GetEnumerator()
        {
            // The order is Default first, then the folder files, then the created sources in the
            // order Create made them.
            return _sources.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Reads a config from its XML text.
        /// </summary>
        protected abstract T CreateConfig(string configData);

        private class DriverConfigSource : IDriverConfigSource
        {
            private readonly T _config;
            private readonly string _filePath;

            internal DriverConfigSource(string name, T config, string filePath)
            {
                Name = name;
                _config = config;
                _filePath = filePath;
            }

            public string Name { get; private set; }

            public IDriverConfig SourceData
            {
                get { return _config; }
            }

            public bool CanSave
            {
                get { return _filePath != null; }
            }

            public void Save()
            {
                if (!CanSave)
                {
                    // Only sources built without a file path end up here, which is Default alone.
                    throw new InvalidOperationException(Resources.ExcGenDrvConfigSaveNotSupported);
                }
                // The config object is written as it is held now, so changes made through
                // SourceData since the source was made are included.
                new XmlConfigSerializer<T>().SerializeFile(_filePath, _config);
            }
        }
    }
}
