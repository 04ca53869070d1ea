/*
 * Builds a ConfigManager by deserializing it with ConfigSerializer from a base config file and a
 * per-user config file. The parameterless overload resolves both paths for ScrumTableConfig.xml
 * through DataFolderUtil.
 */
using ScrumTable.Common.FileSystem;
namespace ScrumTable.Config.ConfigManagement
{
    public static class ConfigManagerFactory
    {
        public static ConfigManager CreateConfigManager()
        {
            return CreateConfigManager(DataFolderUtil.GetConfigFile("ScrumTableConfig.xml"), DataFolderUtil.GetConfigUserPath("ScrumTableConfig.xml"));
        }
        public static ConfigManager CreateConfigManager(string path,string pathUser)
        {
            var sr = new ConfigSerializer<ConfigManager>(path,pathUser);
            return sr.Deserialize();
        }
    }
}
