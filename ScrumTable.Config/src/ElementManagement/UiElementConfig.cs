using System.Collections.Generic;
using System.Xml.Serialization;

namespace ScrumTable.Config.ElementManagement
{
    /// <summary>
    /// A field the item editor shows, or a group of them.
    /// </summary>
    public class UiElementBase
    {
        public UiElementBase()
        {
            Children = new List<UiElementBase>();
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlArray("Children"), XmlArrayItem(ElementName = "Element")]
        public List<UiElementBase> Children { get; set; }
    }

    /// <summary>
    /// The fields the editor of an item type shows: the grouped fields and the memo (long text)
    /// fields, shown on tabs.
    /// </summary>
    public class UiElementConfig : UiElementBase
    {
        public UiElementConfig()
        {
            MemoFields = new List<string>();
        }

        [XmlArray("MemoFields"), XmlArrayItem(ElementName = "Field")]
        public List<string> MemoFields { get; set; }
    }
}
