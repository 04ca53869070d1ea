/*
 * Keeps per-project display settings, serialized as XML, covering state order and ids, state
 * images, reports, report-to-control links and target layouts. SetCurrentConfig must run first: it
 * finds or creates the ElementConfig for a project and driver schema, taking a clone from
 * DefaultElementManager when one exists. It then aligns the stored state lists with the project's
 * live state mappings and writes the stored indices back as state ids. Every later accessor reads
 * or changes that current ElementConfig, and IsClosedState uses the closed-state list rebuilt
 * there. Save writes the whole manager back through a ConfigSerializer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Collections;
using ScrumTable.Common.FileSystem;

namespace ScrumTable.Config.ElementManagement
{
    [XmlRoot(ElementName = "ConfigRoot")]
    public class ElementManager : ISerializationMarker<ElementManager>
    {
        [XmlIgnore]
        public static readonly ElementManager DefaultElementManager;
        private readonly List<ElementConfig> _configList = new List<ElementConfig>();
        /// <summary>
        /// Fallback image resource names keyed by state name, used only when StateImages has no
        /// entry for a state id; ToVerify and Resolved share one image.
        /// </summary>
        private readonly Dictionary<string, string> _defaultStateImages = new Dictionary<string, string> { { "Active", "StateActive" }, { "InProgress", "StateInProgress" }, { "ToVerify", "StateVerify" }, { "Resolved", "StateVerify" }, { "Closed", "StateClosed" } };
        private ElementConfig _currentConfig;
        private List<ScrumState> _closedState;
        [XmlAttribute]
        public string CultureInfo { get; set; }

        /// <summary>
        /// The property has only a getter, so XmlSerializer fills the existing _configList by
        /// adding items to it instead of assigning a new list.
        /// </summary>
        [XmlArray("ConfigList"), XmlArrayItem(ElementName = "Config", Type = typeof(ElementConfig))]
        public List<ElementConfig> ConfigList
        {
            get { return _configList; }
        }

        [XmlIgnore]
        public ElementConfig ElementConfig
        {
            get
            {
                // Throws only when there are no configs and no current one; with configs present
                // and no current one it returns null, which the null check in SetCurrentConfig
                // relies on.
                if (_configList.Count == 0 && _currentConfig == null)
                    throw new System.NullReferenceException("currentConfig");
                return _currentConfig;
            }

            set { _currentConfig = value; }
        }

        [XmlIgnore]
        public ConfigSerializer<ElementManager> Serializer { get; set; }

        public ElementManager()
        {
            CultureInfo = "en-US";
        }

        static ElementManager()
        {
            // Loaded once, when the type is first used; its configs act as per-schema templates
            // for projects that have no entry of their own.
            DefaultElementManager =
                ElementManagerFactory.CreateConfigManager(DataFolderUtil.GetConfigFile("DefaultElementConfig.xml"),
                                                         DataFolderUtil.GetConfigUserPath("DefaultElementConfig.xml"));
        }

        public void SetCurrentConfig(Project project)
        {
            // A stored config matches only when both the project name and the driver schema name
            // match.
            var elementConfig = _configList
                .Find(x => x.ProjectId == project.Name && x.SchemaName == project.
                    Context.DriverInfo.Name);

            //Create a new Element Config 
            if (elementConfig == null)
            {
                // The template is matched on schema alone, because it is shared by all projects of
                // that schema.
                elementConfig = DefaultElementManager.ConfigList
                .Find(x => x.SchemaName == project.Context.DriverInfo.Name);
                if (elementConfig == null)
                {

                    // With no template, the lists start from the project's own state ids and are
                    // renumbered by SortStates before the config is stored.
                    elementConfig = new ElementConfig
                                        {
                                            ProjectId = project.Name,
                                            SchemaName = project.Context.DriverInfo.Name,
                                            StateConfigBug = ConvertScrumStateToPair(project.Types.BugType.StateMappings).ToList(),
                                            StateConfigStory = ConvertScrumStateToPair(project.Types.UserStoryType.StateMappings).ToList(),
                                            StateConfigTask = ConvertScrumStateToPair(project.Types.TaskType.StateMappings).ToList(),
                                        };
                    SortStates(elementConfig);
                    _configList.Add(elementConfig);
                }
                else
                {
                    // Cloned so that changing ProjectId and ConfigName does not alter the shared
                    // template in DefaultElementManager.
                    elementConfig = elementConfig.Clone();
                    elementConfig.ConfigName = project.Name;
                    elementConfig.ProjectId = project.Name;
                    _configList.Add(elementConfig);
                }
            }

            if (ElementConfig == null || elementConfig != ElementConfig)
            {
                // By this point _configList holds a matching entry, so the getter does not throw
                // and this lookup does not return null.
                ElementConfig = _configList.Find(x => x.ProjectId == project.Name && x.SchemaName == project.Context.DriverInfo.Name);
            }

            // Validation must come before ConfigureStateOnProject, because that method looks up
            // each config entry by state name and needs every entry to exist in the project and
            // every index to be unique.
            ValidateConfig(project.Types.BugType, ElementConfig.StateConfigBug);
            ValidateConfig(project.Types.TaskType, ElementConfig.StateConfigTask);
            ValidateConfig(project.Types.UserStoryType, ElementConfig.StateConfigStory);
            ConfigureStateOnProject(project.Types.BugType, ElementConfig.StateConfigBug);
            ConfigureStateOnProject(project.Types.TaskType, ElementConfig.StateConfigTask);
            ConfigureStateOnProject(project.Types.UserStoryType, ElementConfig.StateConfigStory);
            // Rebuilt on each call so that IsClosedState follows the current config; it stays null
            // until SetCurrentConfig has run.
            _closedState = new List<ScrumState>();
            foreach (var serializablePair in ElementConfig.ClosedStateInternal)
            {
                _closedState.Add(new ScrumState(serializablePair.Right, serializablePair.Left));
            }
        }


        public void SetReport(string name, List<Pair<string, string>> pairs)
        {
            ReportConfig reportConfig = GetReport(name);
            if (reportConfig == null)
            {
                reportConfig = new ReportConfig(name);
                ElementConfig.Reports.Add(reportConfig);
            }

            // Replaces the whole parameter list with copies of the given pairs; the report is
            // added first if no report has that name.
            reportConfig.Parameter = pairs.Select(pair => new SerializablePair<string, string>(pair.Left, pair.Right)).ToList();
        }

        public ReportConfig GetReport(string name)
        {
            return ElementConfig.Reports.FirstOrDefault(x => x.Name == name);
        }

        public ReportConfig GetReportControl(string controlName)
        {
            // ReportControl maps a control name (Left) to a report name (Right); null is returned
            // if either lookup fails.
            var serializablePair = ElementConfig.ReportControl.FirstOrDefault(x => x.Left == controlName);

            if (serializablePair != null)
            {
                return GetReport(serializablePair.Right);
            }
            return null;
        }

        public void SetReportControl(string controlName, ReportConfig reportConfig)
        {
            var serializablePair = ElementConfig.ReportControl.FirstOrDefault(x => x.Left == controlName);
            // Passing a null report removes the control's mapping; it does nothing if no mapping
            // exists.
            if (reportConfig == null && serializablePair != null)
            {
                ElementConfig.ReportControl.Remove(serializablePair);
                return;
            }

            if (reportConfig == null)
                return;

            if (serializablePair == null)
            {
                ElementConfig.ReportControl.Add(new SerializablePair<string, string>(controlName, reportConfig.Name));
            }
            else
            {
                serializablePair.Right = reportConfig.Name;
            }
        }

        private void SortStates(ElementConfig config)
        {
            var stateOrder = GetStateOrder(config);
            SetIndex(stateOrder, config.StateConfigBug);
            SetIndex(stateOrder, config.StateConfigStory);
            SetIndex(stateOrder, config.StateConfigTask);
        }

        private List<string> GetStateOrder(ElementConfig config)
        {
            // Story states set the base order, and bug or task states not yet present are added
            // into it.
            var stateOrder = config.StateConfigStory.Select(state => state.Right).ToList();
            AddToOrderIndex(stateOrder, config.StateConfigBug);
            AddToOrderIndex(stateOrder, config.StateConfigTask);
            return stateOrder;
        }

        private void AddToOrderIndex(List<string> stateOrder, List<SerializablePair<int, string>> stateConfigTask)
        {
            foreach (var state in stateConfigTask)
            {
                if (!stateOrder.Contains(state.Right))
                {
                    // Each new state goes before the last two entries. Example: [Active,
                    // InProgress, Resolved, Closed] plus ToVerify gives [Active, InProgress,
                    // ToVerify, Resolved, Closed]. The index needs at least two entries to be
                    // present already.
                    stateOrder.Insert(stateOrder.Count - 2, state.Right);
                }
            }
        }

        private void SetIndex(List<string> stateOrder, List<SerializablePair<int, string>> list)
        {
            foreach (var pair in list)
            {
                // Each state's index becomes its position in the combined order, so the same state
                // name gets the same index in the bug, story and task lists.
                pair.Left = stateOrder.IndexOf(pair.Right);
            }
        }

        private void ValidateConfig(ScrumItemType type, List<SerializablePair<int, string>> config)
        {
            // First pass adds missing project states: index 0 if the list is empty, otherwise the
            // state's position in the combined order, or the current maximum plus 100 if it is not
            // in that order.
            foreach (var state in type.StateMappings)
            {
                var configState = config.FirstOrDefault(x => x.Right == state.Name);
                if (configState == null)
                {
                    int stateIndex = GetStateOrder(ElementConfig).IndexOf(state.Name);
                    var index = config.IsEmpty()
                                    ? 0
                                    : (stateIndex >= 0
                                           ? stateIndex
                                           : config.Max(item => item.Left) + 100);
                    config.Add(new SerializablePair<int, string>(index, state.Name));
                }
            }

            // Second pass drops entries whose state no longer exists on the item type; i-- keeps
            // the loop on the element that moved into the removed slot.
            for (int i = 0; i < config.Count; i++)
            {
                var state = config[i];
                var status = type.StateMappings.FirstOrDefault(tfsstate => tfsstate.Name == state.Right);
                if (status == null)
                {
                    config.Remove(state);
                    i--;
                }
            }

            // Third pass makes indices unique. For each entry, any other entry with the same
            // index, searched from the back and then from the front, is moved to the maximum plus
            // 100. Example: indices [0, 1, 1] become [0, 1, 101]. Only Left values change, so the
            // foreach over the list stays valid.
            foreach (var state in config)
            {
                SerializablePair<int, string> duplicate;
                while ((duplicate = config.FindLast(item => state.Left == item.Left)) != state)
                {
                    duplicate.Left = config.Max(item => item.Left) + 100;
                }

                while ((duplicate = config.Find(item => state.Left == item.Left)) != state)
                {
                    duplicate.Left = config.Max(item => item.Left) + 100;
                }
            }

        }

        private void ConfigureStateOnProject(ScrumItemType type, List<SerializablePair<int, string>> config)
        {
            foreach (var state in config)
            {
                // Writes the configured index as the Id of the project's state with that name.
                type.StateMappings[state.Right].Id = state.Left;
            }

        }

        private IEnumerable<SerializablePair<int, string>> ConvertScrumStateToPair(IEnumerable<ScrumState> states)
        {
            return states.Select(state => new SerializablePair<int, string>(state.Id, state.Name));
        }

        public TargetConfig GetTargetConfig(string target)
        {
            foreach (var config in ElementConfig.TargetConfigs)
            {
                // An existing target config is matched by name. Otherwise the default from
                // TargetConfig is stored, so later calls find it; the result is null if there is
                // no default.
                if (config.TargetName == target)
                {
                    return config;
                }
            }
            var configNew = TargetConfig.GetDefaultConfig(target);
            if (configNew != null)
            {
                ElementConfig.TargetConfigs.Add(configNew);
            }
            return configNew;
        }

        public string GetImgRessourceString(ScrumState state)
        {
            // Images are keyed by state id, not by name. A missing entry is created from the
            // name-based defaults and stored for later calls.
            var item = ElementConfig.StateImages.FirstOrDefault(x => x.Left == state.Id);
            if (item == null)
            {
                item = new SerializablePair<int, string>(state.Id, _defaultStateImages.TryGetValue(state.Name));
                ElementConfig.StateImages.Add(item);
            }

            return item.Right;
        }


        public void Save()
        {
            Serializer.Serialize(this);
        }

        public void Save(string path)
        {
            // The same path is given as both arguments, so the ConfigSerializer gets it as the
            // main and the user file path.
            new ConfigSerializer<ElementManager>(path, path).Serialize(this);
        }

        public int CalcMaxStatesForTarget(TargetConfig config)
        {
            // Counts by enumerating GetStates, after exclusions and Distinct.
            return GetStates(config).Count();
        }

        public IEnumerable<ScrumState> GetStates(TargetConfig config)
        {
            var config1 = new List<SerializablePair<int, string>>();
            // The state lists are joined for every item kind the target shows, so one state can
            // appear more than once before Distinct.
            if (config.IsTask)
            {
                config1 = config1.Concat(ElementConfig.StateConfigTask).ToList();
            }
            if (config.IsStory)
            {
                config1 = config1.Concat(ElementConfig.StateConfigStory).ToList();

            }
            if (config.IsBug)
            {
                config1 = config1.Concat(ElementConfig.StateConfigBug).ToList();
            }

            foreach (var exclude in config.ExcludedStates)
            {
                // Excluded states are compared by index (Left), not by name.
                config1.RemoveAll(x => exclude == x.Left);
            }


            // The states are ordered by index and then passed through Distinct, which uses
            // ScrumState's equality. The result is lazy, so it reflects the config at the time it
            // is enumerated.
            return config1.OrderBy(x => x.Left).Select(item => new ScrumState(item.Right, item.Left)).Distinct();
        }

        public bool IsClosedState(ScrumState state)
        {
            return _closedState.Contains(state);
        }
    }
}
