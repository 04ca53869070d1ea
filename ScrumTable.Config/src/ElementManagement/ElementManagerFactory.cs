/*
 * Creates ElementManager instances by deserializing XML through ConfigSerializer from a config
 * file path and a user path; the parameterless overload resolves both paths for ElementConfig.xml
 * with DataFolderUtil.
 */
using ScrumTable.Common.FileSystem;

namespace ScrumTable.Config.ElementManagement
{
    public static class ElementManagerFactory
    {
        public static ElementManager CreateConfigManager()
        {
            return CreateConfigManager(DataFolderUtil.GetConfigFile("ElementConfig.xml"),
                                       DataFolderUtil.GetConfigUserPath("ElementConfig.xml"));
        }

        public static ElementManager CreateConfigManager(string path, string pathUser)
        {
            return new ConfigSerializer<ElementManager>(path, pathUser).Deserialize();
        }
    }
}
