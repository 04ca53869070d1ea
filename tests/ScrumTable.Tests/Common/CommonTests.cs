/*
 * Checks more ScrumTable.Common helpers: XML config sections and their property wrappers, AES
 * encryption of stored secrets, INI text parsing, DataSet extensions, a progress monitor that
 * calls back when the import ends, an insertion-ordered dictionary, value ranges and logging
 * through log4net. The two section classes at the top give the shape that the config test writes
 * to a temp file and reads back. The file-based tests use unique temp names and delete them,
 * except the logging test, which reads the shared log under local application data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Config.Xml;
using ScrumTable.Common.Data;
using ScrumTable.Common.Logging;
using ScrumTable.Common.Monitoring;
using ScrumTable.Common.Security;
using ScrumTable.Common.Text;
using Xunit;

namespace ScrumTable.Tests.Common
{
    /// <summary>
    /// Each attribute becomes a config property, Provider is marked read-only for the property
    /// wrappers, and Services is written as a Services element holding one Service element per
    /// item.
    /// </summary>
    [XmlRoot("Settings")]
    public class SettingsSection : XmlConfigSectionBase
    {
        [XmlAttribute] public bool SaveEnabled { get; set; }
        [XmlAttribute, XmlConfigReadOnly] public string Provider { get; set; }
        [XmlArray("Services"), XmlArrayItem(typeof(ServiceSection), ElementName = "Service")]
        public List<ServiceSection> Services { get; set; }
    }

    public class ServiceSection : XmlConfigSectionBase
    {
        [XmlAttribute] public string Name { get; set; }
    }

    public class CommonTests
    {
        [Fact]
        public void XmlConfigIsWrittenAndReadBackWithItsValuesAndSections()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var serializer = new XmlConfigSerializer<SettingsSection>();
            serializer.SerializeFile(file, new SettingsSection
            {
                SaveEnabled = true, Provider = "xml", Services = new List<ServiceSection> { new ServiceSection { Name = "Wss" } }
            });
            try
            {
                SettingsSection read = serializer.DeserializeFile(file);

                Assert.True(read.SaveEnabled);
                // Properties is keyed by property name, and setting a wrapper's Value writes
                // through to the section object, as the next assertions show.
                IXmlConfigProperty saveEnabled = read.Properties.Single(p => p.Key == "SaveEnabled").Value;
                Assert.False(saveEnabled.IsReadOnly);
                Assert.True(read.Properties.Single(p => p.Key == "Provider").Value.IsReadOnly);
                saveEnabled.Value = false;
                Assert.False(read.SaveEnabled);
                Assert.Equal("Wss", ((ServiceSection)read.Sections.Single().Value.Single()).Name);
            }
            finally
            {
                File.Delete(file);
            }
            // Deserializing an empty string throws instead of giving a default section.
            Assert.Throws<ArgumentNullOrEmptyException>(() => serializer.Deserialize(""));
        }

        [Fact]
        public void AesEncryptionRoundTripsAStoredSecret()
        {
            string cipher = AESEncryption.Encrypt("pass word", "key", "saltsalt", 2, "16CHARSLONG12345", 256);

            Assert.NotEqual("pass word", cipher);
            Assert.Equal("pass word", AESEncryption.Decrypt(cipher, "key", "saltsalt", 2, "16CHARSLONG12345", 256));
            // Decrypting with a different key string must not give back the original; the test
            // expects a different string rather than an exception.
            Assert.NotEqual("pass word", AESEncryption.Decrypt(cipher, "other", "saltsalt", 2, "16CHARSLONG12345", 256));
        }

        [Fact]
        public void IniParserReadsKeysAndValuesAndWritesThemBack()
        {
            var parser = new IniParser();
            // The input holds a Server line whose value itself contains '=' and ':', a blank line,
            // a line of only ' = ' and a User line; only Server and User become keys, so the count
            // is 2, and the value keeps everything after the first '=', trimmed.
            IDictionary<string, string> parsed = parser.Parse("Server = http://host:8080/x=1\n\n = \nUser=alice\n");

            Assert.Equal(2, parsed.Count);
            Assert.Equal("http://host:8080/x=1", parsed["Server"]);
            Assert.Equal(parsed, parser.Parse(parser.ToString(parsed)));
        }

        [Fact]
        public void DataSetHelpersEnsureTablesAndTellKeys()
        {
            var set = new DataSet();
            // Calling EnsureDataTable twice with one name leaves a single table.
            set.EnsureDataTable("Tasks");
            set.EnsureDataTable("Tasks");

            DataTable table = set.GetTables().Single();
            Assert.False(table.HasPrimaryKey());
            table.PrimaryKey = new[] { table.Columns.Add("Id", typeof(int)) };
            table.Rows.Add(1);
            Assert.True(table.HasPrimaryKey());
            Assert.Equal(1, table.GetRows().Single()["Id"]);
            Assert.Equal("Id", table.GetColumns().Single().ColumnName);
        }

        private class RecordingMonitor : IDataImportMonitor
        {
            public readonly List<string> Calls = new List<string>();
            public void StartSubProgress(string identifier) { Calls.Add("start " + identifier); }
            public void ReportProgress(string identifier, byte current) { Calls.Add(identifier + " " + current); }
            public void ReportProgress(string identifier, int current, int max) { Calls.Add(identifier + " " + current + "/" + max); }
            public void EndSubProgress(string identifier, Exception e) { Calls.Add("end " + identifier); }
        }

        [Fact]
        public void CallbackMonitorCallsBackWhenItsFirstSubProgressEnds()
        {
            var decorated = new RecordingMonitor();
            var results = new List<IAsyncResult>();
            var monitor = new CallbackDataImportMonitor(results.Add, decorated);
            var error = new InvalidOperationException();

            // Sub-progresses nest: load starts first, so ending the inner stories does not call
            // back, and only ending load does, with the error given to that EndSubProgress carried
            // in the DataResult.
            monitor.StartSubProgress("load");
            monitor.StartSubProgress("stories");
            monitor.ReportProgress("stories", 1, 2);
            monitor.EndSubProgress("stories", null);
            Assert.Empty(results);
            monitor.EndSubProgress("load", error);

            Assert.Same(error, ((ScrumTable.Common.Threading.DataResult)results.Single()).Error);
            Assert.Equal(new[] { "start load", "start stories", "stories 1/2", "end stories", "end load" }, decorated.Calls);
        }

        [Fact]
        public void OrderedDictionaryKeepsInsertionOrderAndRefusesDuplicates()
        {
            // The indexer adds c at the end when it is missing; after a is removed and b is
            // reassigned, the keys keep their first insertion order (b, c) and b holds its new
            // value 4.
            IDictionary<string, int> dict = new OrderedDictionary<string, int>();
            dict.Add("b", 1);
            dict.Add("a", 2);
            dict["c"] = 3;
            dict.Remove("a");
            dict["b"] = 4;

            Assert.Equal(new[] { "b", "c" }, dict.Keys.ToArray());
            Assert.Equal(new[] { 4, 3 }, dict.Values.ToArray());
            Assert.Throws<ArgumentException>(() => dict.Add("c", 5));
        }

        [Fact]
        public void ValueRangeParsesItsSelectedValueAndChecksIndexes()
        {
            // Items are split at '#' and trimmed; the parenthesized item is the selected one, so
            // index 1 is selected, and its value keeps the parentheses.
            ValueRange<string> range = ValueRange<string>.Parse("a # (b) # c");

            Assert.Equal(3, range.Count);
            Assert.Equal(1, range.SelectedIndex);
            Assert.Equal("(b)", range[1]);
            Assert.Equal(-1, ValueRange<string>.Parse("a # b").SelectedIndex);
            Assert.Throws<ArgumentOutOfRangeException>(() => range[3]);
        }

        [Fact]
        public void LoggerWritesThroughLog4NetToTheConfiguredFile()
        {
            LoggerConfig.RegisterConfigFile("Logging/LoggingConfig.xml");
            string message = "logged " + Guid.NewGuid();

            Logger<CommonTests>.InfoFormat("{0}", message);
            // Shutting log4net down flushes and closes its appenders, so the file can be read in
            // full afterward.
            log4net.LogManager.Shutdown();

            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ScrumTable", "Logs", "ScrumTable.log");
            Assert.Contains(message, File.ReadAllText(logFile));
        }
    }
}
