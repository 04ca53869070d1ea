using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using ScrumTable.Common.Collections;

namespace ScrumTable.Config.ConfigManagement
{
    /// <summary>
    /// The program's settings (ScrumTableConfig.xml): the language, the on-screen keyboard, the
    /// screens in use with the control each starts with, and the configs of the boards.
    /// </summary>
    [XmlRoot(ElementName = "ScrumTableConfig")]
    public class ConfigManager : ISerializationMarker<ConfigManager>
    {
        private Config _config;

        public ConfigManager()
        {
            CultureInfo = "en-US";
            ConfigList = new List<Config>();
            ScreenSettings = new List<ScreenSetting>();
            MultiScreenSettings = new List<MultiScreenSetting>();
        }

        /// <summary>
        /// Raised when the control a screen starts with changed.
        /// </summary>
        public event ScreenSettingChanged ChangedScreenSettings;

        [XmlAttribute]
        public string CultureInfo { get; set; }

        [XmlAttribute]
        public bool OnboardKeyboardEnabled { get; set; }

        [XmlArray("Configs"), XmlArrayItem(ElementName = "Config")]
        public List<Config> ConfigList { get; set; }

        [XmlArray("Screens"), XmlArrayItem(ElementName = "Screen")]
        public List<ScreenSetting> ScreenSettings { get; set; }

        [XmlArray("MultiScreens"), XmlArrayItem(ElementName = "MultiScreen")]
        public List<MultiScreenSetting> MultiScreenSettings { get; set; }

        /// <summary>
        /// The config in use: the one SetCurrentConfig chose, else the first.
        /// </summary>
        [XmlIgnore]
        public Config Config
        {
            get { return _config ?? (_config = ConfigList.FirstOrDefault() ?? new Config()); }
        }

        [XmlIgnore]
        public ConfigSerializer<ConfigManager> Serializer { get; set; }

        public void SetCurrentConfig(int configId)
        {
            _config = ConfigList.FirstOrDefault(config => config.Id == configId);
        }

        public ScreenSetting GetScreenSettings(string screenName)
        {
            return ScreenSettings.FirstOrDefault(setting => setting.ScreenName == screenName);
        }

        /// <summary>
        /// The setting of the screens shown as one that the given screen belongs to, if any.
        /// </summary>
        public MultiScreenSetting GetMultiScreenSettings(string screenName)
        {
            return MultiScreenSettings.FirstOrDefault(setting => setting.ScreenNames.Contains(screenName));
        }

        /// <summary>
        /// Sets the control (and its arguments) the screen starts with.
        /// </summary>
        public void AddScreenSettings(string screenName, Type startControl, string args)
        {
            ScreenSetting setting = GetScreenSettings(screenName);
            if (setting == null)
            {
                setting = new ScreenSetting { ScreenName = screenName };
                ScreenSettings.Add(setting);
            }
            setting.StartControl = (startControl == null) ? null : startControl.AssemblyQualifiedName;
            setting.Args = args;
            if (ChangedScreenSettings != null)
            {
                ChangedScreenSettings(this, EventArgs.Empty);
            }
        }

        public void Save()
        {
            Serializer.Serialize(this);
        }
    }

    /// <summary>
    /// The settings of the boards: the size of the item controls, the ranking ranges of the
    /// planning columns, and how bugs and rankings are shown.
    /// </summary>
    public class Config
    {
        public Config()
        {
            ControlSize = new Point(300, 200);
            RankingMust = new Range(0, 100);
            RankingShould = new Range(100, 200);
            RankingCould = new Range(200, double.MaxValue);
        }

        [XmlAttribute]
        public int Id { get; set; }

        public Point ControlSize { get; set; }

        [XmlAttribute]
        public bool IsBugUserStory { get; set; }

        [XmlAttribute]
        public bool IsStackRankDescending { get; set; }

        [XmlAttribute]
        public bool MultiScreenModeEnabled { get; set; }

        [XmlAttribute]
        public bool ShowResizeButton { get; set; }

        /// <summary>Whether the scrum map shows the project's own map instead of the standard one.</summary>
        public bool ShowCustomScrumMap { get; set; }

        public Range RankingMust { get; set; }

        public Range RankingShould { get; set; }

        public Range RankingCould { get; set; }
    }

    /// <summary>
    /// The control a screen starts with.
    /// </summary>
    public class ScreenSetting
    {
        [XmlAttribute]
        public string ScreenName { get; set; }

        /// <summary>
        /// The assembly-qualified name of the control's type.
        /// </summary>
        [XmlAttribute]
        public string StartControl { get; set; }

        [XmlAttribute]
        public string Args { get; set; }

        [XmlIgnore]
        public Type StartControlAsType
        {
            get { return string.IsNullOrEmpty(StartControl) ? null : Type.GetType(StartControl, false); }
        }
    }

    /// <summary>
    /// Several screens shown as one, and the control they start with.
    /// </summary>
    public class MultiScreenSetting
    {
        public MultiScreenSetting()
        {
            ScreenNames = new List<string>();
        }

        [XmlArray("ScreenNames"), XmlArrayItem(ElementName = "Name")]
        public List<string> ScreenNames { get; set; }

        [XmlAttribute]
        public string StartControl { get; set; }

        [XmlIgnore]
        public Type StartControlAsType
        {
            get { return string.IsNullOrEmpty(StartControl) ? null : Type.GetType(StartControl, false); }
        }
    }
}
