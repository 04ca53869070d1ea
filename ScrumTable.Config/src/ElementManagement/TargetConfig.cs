/*
 * Holds the display settings for one named board or report target, in a shape XmlSerializer can
 * read and write: which item types to show, which state numbers to exclude, and whether only the
 * current iteration counts. The Is* flags are computed from ShowTypes and kept out of the XML.
 * GetDefaultConfig supplies built-in settings for four known target names.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
namespace ScrumTable.Config.ElementManagement
{
    [System.Serializable()]
    public class TargetConfig
    {
        [XmlAttribute]
        public string TargetName { get; set; }

        /// <summary>
        /// Serialized as a ShowTypes element with one Entry child per string. The Is* properties
        /// match these strings exactly and case-sensitively, so "bug" does not set IsBug.
        /// </summary>
        [XmlArrayItem(Type = typeof(string), ElementName = "Entry")]
        [XmlArray("ShowTypes")]
        public List<string> ShowTypes { get; set; }

        /// <summary>
        /// Serialized as an ExcludedStates element with one integer Entry child per state.
        /// </summary>
        [XmlArrayItem(Type = typeof(int), ElementName = "Entry")]
        [XmlArray("ExcludedStates")]
        public List<int> ExcludedStates { get; set; }

        public bool IsCurrentIteration { get; set; }

        /// <summary>
        /// XmlIgnore keeps this computed flag out of the file. For example, ShowTypes
        /// {"Story","Bug"} gives IsBug and IsStory true and IsTask false.
        /// </summary>
        [XmlIgnore]
        public bool IsBug
        {
            get
            {
                return ShowTypes.Contains("Bug");
            }
        }
        [XmlIgnore]
        public bool IsStory
        {
            get
            {
                return ShowTypes.Contains("Story");
            }
        }

        [XmlIgnore]
        public bool IsTask
        {
            get
            {
                return ShowTypes.Contains("Task");
            }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. It leaves both lists unset, so they
        /// are filled only by the XML or by an initializer such as those in GetDefaultConfig.
        /// </summary>
        public TargetConfig()
        {
        }

        #region "Static Defaults"
        /// <summary>
        /// Constructs the default config.
        /// </summary>
        /// <param name="target">The target.</param>
        public static TargetConfig GetDefaultConfig(string target)
        {
            // Target names must match exactly. Each case builds a fresh instance with its own
            // lists, so a caller can change one default without affecting another. The three
            // task-oriented targets differ only in TargetName.
            switch (target)
            {
                case "DailyScrumStoryBoard":
                    return new TargetConfig
                            {
                                TargetName = "DailyScrumStoryBoard",
                                ShowTypes = new List<string> { "Story", "Bug" },
                                ExcludedStates = new List<int>(),
                                IsCurrentIteration = true
                            };
                case "DailyScrumTaskBoard":
                    return new TargetConfig
                            {
                                TargetName = "DailyScrumTaskBoard",
                                ShowTypes = new List<string> { "Task", "Bug" },
                                ExcludedStates = new List<int>(),
                                IsCurrentIteration = true
                            };
                case "DailyScrumBoard":
                    return new TargetConfig
                            {
                                TargetName = "DailyScrumBoard",
                                ShowTypes = new List<string> { "Task", "Bug" },
                                ExcludedStates = new List<int>(),
                                IsCurrentIteration = true
                            };
                case "DailyScrumIndividualReport":
                    return new TargetConfig
                            {
                                TargetName = "DailyScrumIndividualReport",
                                ShowTypes = new List<string> { "Task", "Bug" },
                                ExcludedStates = new List<int>(),
                                IsCurrentIteration = true
                            };
            }
            // An unrecognized name, including null, matches no case and ends here, with the name
            // as the exception message.
            throw new System.NotSupportedException(target);
        }
        #endregion
    }
}
