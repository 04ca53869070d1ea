using ScrumTable.Common.Config.Xml;

namespace ScrumTable.DL.Data.Common.Config.Driver
{
    /// <summary>
    /// The settings of a data driver, read from its driver config file.
    /// </summary>
    public interface IDriverConfig : IXmlConfigSection
    {
    }
}
