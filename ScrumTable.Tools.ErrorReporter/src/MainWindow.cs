/*
 * Shows the error text passed as the first command-line argument and offers buttons to restart
 * ScrumTable.exe, send the error through MAPI, or quit the application.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using ScrumTable.Common.SysLibs;

namespace ScrumTable.Tools.ErrorReporter
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            String[] args = Environment.GetCommandLineArgs();
            // Element zero is the program itself, so the error text is element one; further
            // arguments are ignored.
            if (args.Count() > 1)
            {
                ErrorText.Text = args[1];
            }
        }

        void OnRestartClick(object sender, RoutedEventArgs e)
        {
            // Looks for ScrumTable.exe in the directory that holds this tool's assembly.
            String scrumTableExe = new FileInfo(Application.ResourceAssembly.Location).Directory.FullName + @"\ScrumTable.exe";
            if (File.Exists(scrumTableExe))
            {
                Process.Start(scrumTableExe);
            }
            // Shuts down even when the executable is missing, without telling the user.
            Application.Current.Shutdown();
        }

        void OnSendErrorClick(object sender, RoutedEventArgs e)
        {
            MAPI.SendErrorToScrumTable();
        }

        void OnLeaveClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
