/*
 * Back side of a bug card, where the bug's fields are edited. An optional custom XAML layout for
 * the property area is loaded at construction. Whenever the property area is empty after a data
 * context change, the property and memo areas are generated from the bug element configuration.
 * The last bug's Id is kept across a detach, so reattaching the same bug keeps the generated
 * parts. The bug is saved when the control is released.
 */
using System.Windows;
using System.Windows.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.View.WinTouch.Util;
using ScrumTable.UI.ViewModel;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    public partial class BugControlBack
    {
        private string _oldContextId;

        public BugControlBack()
        {
            InitializeComponent();

            // If a custom layout exists, it fills the property area, so the first data context set
            // finds content there and the default parts are not generated.
            var content = GuiLoader.GetCustomGuiFor("BugControlBack");

            if (content != null)
            {
                var xxx = (FrameworkElement)System.Windows.Markup.XamlReader.Parse(content);
                // Measuring with unbounded space gives the layout's natural height, and the
                // attribute row is sized to it.
                xxx.Measure(new Size(double.MaxValue, double.MaxValue));
                AttributRow.Height = new GridLength(xxx.DesiredSize.Height);
                PropertyPart.Content = xxx;
            }

            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;
        }

        protected override void ReleaseManagedResources()
        {
            var bugViewModel = DataContext as BugViewModel;
            // The underlying bug is saved unless its view model is already disposed.
            if (bugViewModel != null && !bugViewModel.IsDisposed)
            {
                bugViewModel.Original.Save();
            }
            base.ReleaseManagedResources();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Title.SelectAll();
            Title.Focus();
            // Unsubscribing here means the title is selected and focused only on the first load.
            Loaded -= OnLoaded;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the context switches directly between two different view models (compared by
            // reference), the parts are discarded and rebuilt.
            if (e.NewValue != null && e.OldValue != null && e.NewValue != e.OldValue)
            {
                PropertyPart.Content = null;
                MemoPart.Content = null;
            }
            else if (_oldContextId != null && e.OldValue == null && e.NewValue != null)
            {
                // Example: bug A detaches and its Id is stored, then bug B attaches. The Ids
                // differ, so the parts are cleared and rebuilt. If A attaches again instead, the
                // existing parts stay.
                if (((BugViewModel) e.NewValue).Id != _oldContextId)
                {
                    PropertyPart.Content = null;
                    MemoPart.Content = null;
                    _oldContextId = null;
                }
            }
            else if (e.NewValue == null && e.OldValue != null)
            {
                _oldContextId = ((BugViewModel) e.OldValue).Id;
            }

            if (PropertyPart.Content == null)
            {
                PropertyPart.Content = CreateDynamicUiFactory.CreateDynamicPart(DataContext as BugViewModel,
                                                                                ElementManager.ElementConfig.
                                                                                    BugElement, true);
                MemoPart.Content = CreateDynamicUiFactory.CreateMemoParts(DataContext as BugViewModel,
                                                                          ElementManager.ElementConfig.BugElement);
            }
        }

        private void OnAttachmentSelected(object sender, SelectionChangedEventArgs e)
        {
            Tool.ScrumInkCanvas.ShowSelectedAttachment((ListBox)sender);
        }

        private void OnAddAttachmentClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is BugViewModel)
            {
                Tool.ScrumInkCanvas.CreateAndShowInkCanvas(DataContext as BugViewModel, null);
            }
        }
    }
}
