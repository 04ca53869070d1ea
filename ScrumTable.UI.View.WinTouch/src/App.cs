/*
 * Starts the touch program in a fixed order: logging first, then the crash handler, then a Unity
 * container filled one step at a time, and finally the main window. Each container step is wrapped
 * in Logger SurroundInfo with a start and a completion message. The container and the config
 * manager are held in locals that later steps read, so the order of those steps matters. An
 * unhandled dispatcher exception is logged, the error reporter next to this assembly is started
 * with the exception message, and the program exits with code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using ScrumTable.Common.Logging;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.Config.ElementManagement;
using ScrumTable.Config.UserManagement;
using ScrumTable.UI.View.Localization;
using ScrumTable.UI.View.WinTouch.UserControls.Tool.Toast;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.Data;
using ScrumTable.UI.ViewModel.Tools.Toast;
using Unity;

namespace ScrumTable.UI.View.WinTouch
{
    /// <summary>
    /// The program: sets up the logging, the settings, the accounts and the view models in the
    /// program's container and opens the main window on the start screen. A crash starts the
    /// error reporter.
    /// </summary>
    public partial class App
    {
        private const string ErrorReporterProgram = "ScrumTable.Tools.ErrorReporter.exe";

        protected override void OnStartup(StartupEventArgs eventArgs)
        {
            InitializeLogging();
            // Hooked up right after logging, so that dispatcher exceptions raised from here on
            // reach the handler and can be logged.
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogStartUp, WinTouch.Properties.Resources.LogStartUpCompleted, () =>
            {
                base.OnStartup(eventArgs);
                // Assigned inside the lambdas below and read by the steps after them; reordering
                // the steps can leave these locals null when they are used.
                IUnityContainer container = null;
                Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogInitializeDiContainer, WinTouch.Properties.Resources.LogInitializeDiContainerCompleted, () => container = new UnityContainer());
                ConfigManager configManager = null;
                Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogInitializeConfigManager, WinTouch.Properties.Resources.LogInitializeConfigManagerCompleted,
                    () => container.RegisterInstance(configManager = ConfigManagerFactory.CreateConfigManager()));
                Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogInitializeElementManager, WinTouch.Properties.Resources.LogInitializeElementManagerCompleted,
                    () => container.RegisterInstance(ElementManagerFactory.CreateConfigManager()));
                Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogInitializeUserManager, WinTouch.Properties.Resources.LogInitializeUserManagerCompleted,
                    () => container.RegisterInstance(LoginAccountManager.Load()));
                // Reads the culture from configManager, so this step has to stay after the config
                // manager registration.
                Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogInitializeLanguage, WinTouch.Properties.Resources.LogInitializeLanguageCompleted,
                    () => LanguageContext.Instance.CultureString = configManager.CultureInfo);
                // RegisterSingleton gives every resolve from this container the same shared
                // instance of the type.
                Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogInitializeViewModel, WinTouch.Properties.Resources.LogInitializeViewModelCompleted,
                    () => container.RegisterSingleton<ScrumViewModelData>());
                Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogInitializeUiController, WinTouch.Properties.Resources.LogInitializeUiControllerCompleted,
                    () => container.RegisterSingleton<ScrumController>());
                Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogInitializeToastViewModel, WinTouch.Properties.Resources.LogInitializeToastViewModelCompleted,
                    () => container.RegisterSingleton<ViewModelToastScreen>());
                // Runs last because the start screen resolves the toast view model, which must
                // already be registered.
                Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogInitializeStartScreen, WinTouch.Properties.Resources.LogInitializeStartScreenCompleted, () => ShowStartScreen(container));
            });
            Logger<App>.Info(WinTouch.Properties.Resources.LogProgramStartUp);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logger<App>.Info(WinTouch.Properties.Resources.LogProgramClosed);
            base.OnExit(e);
        }

        private void ShowStartScreen(IUnityContainer container)
        {
            var screen = new AppScreen(container);
            MainWindow = screen;
            // BuildUp injects dependencies into the screen that already exists, and registering it
            // afterwards lets later resolves return this same window.
            container.BuildUp(screen);
            container.RegisterInstance(screen);
            // The toast control is built on the singleton toast view model and placed in the
            // screen's error placeholder before the window is shown.
            screen.ToastControl = new ToastPublisherControl(container.Resolve<ViewModelToastScreen>());
            screen.ErrorPlaceHolder.Content = screen.ToastControl;
            screen.Show();
        }

        private static void InitializeLogging()
        {
            Logger<App>.SurroundInfo(WinTouch.Properties.Resources.LogInitializeLogging, WinTouch.Properties.Resources.LogInitializeLoggingCompleted,
                () => LoggerConfig.RegisterConfigFile("Logging/LoggingConfig.xml"));
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception == null)
            {
                Logger<App>.Error(WinTouch.Properties.Resources.LogProgramCrashNoException);
            }
            else
            {
                Logger<App>.Error(WinTouch.Properties.Resources.LogProgramCrash, e.Exception);
            }
            try
            {
                string reporter = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ErrorReporterProgram);
                // The message is wrapped in double quotes, and any inner double quotes become
                // single quotes, so it reaches the reporter as one argument. For example, file "a"
                // missing becomes "file 'a' missing". A null exception sends an empty quoted
                // argument.
                Process.Start(reporter, "\"" + (e.Exception == null ? string.Empty : e.Exception.Message.Replace("\"", "'")) + "\"");
            }
            catch (Exception restartError)
            {
                // A failure to start the reporter is only logged, so the shutdown below still
                // runs.
                Logger<App>.Error(WinTouch.Properties.Resources.LogProgramRestartFailed, restartError);
            }
            // Marking the exception handled stops the default WPF crash, and Shutdown(1) ends the
            // program with exit code 1.
            e.Handled = true;
            Shutdown(1);
        }
    }
}
