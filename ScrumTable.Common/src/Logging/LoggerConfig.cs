using System;
using System.IO;
using log4net.Config;

namespace ScrumTable.Common.Logging
{
    public static class LoggerConfig
    {
        /// <summary>
        /// Configures log4net from the given XML file; a relative path is taken from the program's
        /// folder.
        /// </summary>
        public static void RegisterConfigFile(string configFile)
        {
            PreCondition.AssertNotNullOrEmpty(configFile, "configFile");

            XmlConfigurator.ConfigureAndWatch(
                new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFile)));
        }
    }
}
