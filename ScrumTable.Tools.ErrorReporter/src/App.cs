/*
 * Sets up logging from an XML configuration file first, then runs the normal WPF startup between
 * start and completion log messages that both carry the executing assembly's version.
 */
using System;
using System.Reflection;
using System.Windows;
using ScrumTable.Common.Logging;

namespace ScrumTable.Tools.ErrorReporter
{
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs eventArgs)
        {
            // Runs before the surrounded startup so that the startup messages go through the
            // registered configuration.
            InitializeLogging();

            Logger<App>.SurroundInfo(
                String.Format(ErrorReporter.Properties.Resources.LogStartUp, Assembly.GetExecutingAssembly().GetName().Version),
                String.Format(ErrorReporter.Properties.Resources.LogStartUpCompleted, Assembly.GetExecutingAssembly().GetName().Version),
                () => base.OnStartup(eventArgs));
        }

        private void InitializeLogging()
        {
            Logger<App>.SurroundInfo(ErrorReporter.Properties.Resources.LogInitializeLogging, ErrorReporter.Properties.Resources.LogInitializeLoggingCompleted,
                () =>
                {
                    // The path is relative, so it is resolved against the process working
                    // directory.
                    LoggerConfig.RegisterConfigFile("Logging/LoggingConfig.xml");
                });
        }
    }
}
