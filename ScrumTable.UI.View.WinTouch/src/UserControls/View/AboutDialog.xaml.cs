using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using ScrumTable.UI.View.Localization;

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : ScrumUserControl
    {
        public AboutDialog()
        {
            InitializeComponent();

            // Shows the version of the assembly that holds this dialog.
            VersionId.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;

        }

        /// <summary>
        /// Open a link in systems default browser.
        /// </summary>
        /// <param name="sender">Default parameter.</param>
        /// <param name="e">Default parameter.</param>
        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var hyperlink = (Hyperlink)sender;
            var uri = hyperlink.NavigateUri.ToString();
            // Process.Start hands the address to the shell; marking the event handled keeps the
            // Hyperlink from navigating on its own.
            Process.Start(new ProcessStartInfo(uri));
            e.Handled = true;
        }


    }
}
