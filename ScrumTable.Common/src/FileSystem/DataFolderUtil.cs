using System;
using System.IO;

namespace ScrumTable.Common.FileSystem
{
    /// <summary>
    /// The program's folders: the files shipped beside the program, and the user's own data and
    /// config folders below the local application data folder.
    /// </summary>
    public static class DataFolderUtil
    {
        private const string ProductFolder = "ScrumTable";

        public static string GetDataPath()
        {
            return DirectoryUtil.EnsureExists(Path.Combine(GetUserPath(), "Data")).FullName;
        }

        public static string GetConfigPath()
        {
            return DirectoryUtil.EnsureExists(Path.Combine(GetUserPath(), "Config")).FullName;
        }

        public static string GetDataFile(string fileName)
        {
            return Path.Combine(GetDataPath(), fileName);
        }

        /// <summary>
        /// The shipped (default) copy of a config file, beside the program.
        /// </summary>
        public static string GetConfigFile(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        /// <summary>
        /// The user's copy of a config file, which changes are written to.
        /// </summary>
        public static string GetConfigUserPath(string fileName)
        {
            return Path.Combine(GetConfigPath(), fileName);
        }

        public static DirectoryInfo CreateRandomFolderInTemp()
        {
            return DirectoryUtil.EnsureExists(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        }

        private static string GetUserPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductFolder);
        }
    }
}
