using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ScrumTable.Common.Collections;

namespace ScrumTable.Config.ElementManagement
{
    /// <summary>
    /// The screen element layout of a project (or, in the defaults, of a schema): the order of the
    /// workflow states per type, the closed states, the state images, the board (target) configs,
    /// the reports with their parameters, and the fields the item editors show.
    /// </summary>
    public class ElementConfig
    {
        public ElementConfig()
        {
            StateConfigBug = new List<SerializablePair<int, string>>();
            StateConfigStory = new List<SerializablePair<int, string>>();
            StateConfigTask = new List<SerializablePair<int, string>>();
            ClosedStateInternal = new List<SerializablePair<int, string>>();
            StateImages = new List<SerializablePair<int, string>>();
            TargetConfigs = new List<TargetConfig>();
            Reports = new List<ReportConfig>();
            ReportControl = new List<SerializablePair<string, string>>();
            StoryElement = new UiElementConfig();
            BugElement = new UiElementConfig();
        }

        [XmlAttribute]
        public string ConfigName { get; set; }

        [XmlAttribute]
        public string ProjectId { get; set; }

        [XmlAttribute]
        public string SchemaName { get; set; }

        /// <summary>
        /// The states of the bug type by their order index.
        /// </summary>
        [XmlArray("StateConfigBug"), XmlArrayItem(ElementName = "State")]
        public List<SerializablePair<int, string>> StateConfigBug { get; set; }

        [XmlArray("StateConfigStory"), XmlArrayItem(ElementName = "State")]
        public List<SerializablePair<int, string>> StateConfigStory { get; set; }

        [XmlArray("StateConfigTask"), XmlArrayItem(ElementName = "State")]
        public List<SerializablePair<int, string>> StateConfigTask { get; set; }

        /// <summary>
        /// The states whose items count as done.
        /// </summary>
        [XmlArray("ClosedStates"), XmlArrayItem(ElementName = "State")]
        public List<SerializablePair<int, string>> ClosedStateInternal { get; set; }

        /// <summary>
        /// The image of each state, by the state's order index.
        /// </summary>
        [XmlArray("StateImages"), XmlArrayItem(ElementName = "Image")]
        public List<SerializablePair<int, string>> StateImages { get; set; }

        [XmlArray("TargetConfigs"), XmlArrayItem(ElementName = "TargetConfig")]
        public List<TargetConfig> TargetConfigs { get; set; }

        [XmlArray("Reports"), XmlArrayItem(ElementName = "Report")]
        public List<ReportConfig> Reports { get; set; }

        /// <summary>
        /// The report each report control shows, by the control's name.
        /// </summary>
        [XmlArray("ReportControls"), XmlArrayItem(ElementName = "ReportControl")]
        public List<SerializablePair<string, string>> ReportControl { get; set; }

        public UiElementConfig StoryElement { get; set; }

        public UiElementConfig BugElement { get; set; }

        /// <summary>
        /// A deep copy, by serializing and reading back.
        /// </summary>
        public ElementConfig Clone()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ElementConfig));
            using (System.IO.StringWriter writer = new System.IO.StringWriter())
            {
                serializer.Serialize(writer, this);
                using (System.IO.StringReader reader = new System.IO.StringReader(writer.ToString()))
                {
                    return (ElementConfig)serializer.Deserialize(reader);
                }
            }
        }
    }
}
