using System.Collections.Generic;

namespace ScrumTable.UI.View.Converter
{
    /// <summary>
    /// An entry of a value menu: a value to choose, or a group of further entries.
    /// </summary>
    public class ElementMenuHierarchical
    {
        public ElementMenuHierarchical(object value)
        {
            Value = value;
            Element = new List<ElementMenuHierarchical>();
        }

        public object Value { get; private set; }

        public IList<ElementMenuHierarchical> Element { get; private set; }
    }
}
