using System.Xml;

namespace ScrumTable.Common.Xml
{
    /// <summary>
    /// Contains helper methods for XML nodes.
    /// </summary>
    public static class XmlNodeUtil
    {
        /// <summary>
        /// Gets the value of the attribute with the given name, or null if the node has no such attribute.
        /// </summary>
        public static string GetAttributeValue(this XmlNode node, string attributeName)
        {
            PreCondition.AssertNotNull(node, "node");

            XmlAttribute attribute = (node.Attributes != null) ? node.Attributes[attributeName] : null;
            return (attribute != null) ? attribute.Value : null;
        }
    }
}
