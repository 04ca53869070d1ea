/*
 * Shows a list of named loads over a half transparent background, each load as a text above a
 * progress bar bound to a LoadItem. StartSubProgress adds an item, ReportProgress updates the
 * first item with the same name, and EndSubProgress removes that item. Because the list is
 * observable, the screen follows each change. The items are dependency objects, so these calls
 * belong on the control's thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// The loading screen: the parts of a load in progress, each with its progress.
    /// </summary>
    public class LoadScreen : UserControl
    {
        /// <summary>A part of the load and how far it has got, in percent.</summary>
        public class LoadItem : DependencyObject
        {
            /// <summary>
            /// A dependency property, so the bound progress bar redraws whenever Progress changes.
            /// </summary>
            public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(LoadItem));

            public string Name { get; internal set; }

            public double Progress
            {
                get { return (double)GetValue(ProgressProperty); }
                internal set { SetValue(ProgressProperty, value); }
            }
        }

        public LoadScreen()
        {
            ItemsToLoad = new ObservableCollection<LoadItem>();
            var progressBar = new FrameworkElementFactory(typeof(ProgressBar));
            progressBar.SetValue(FrameworkElement.HeightProperty, 20.0);
            // The bar keeps its default range of 0 to 100, so progress is given in percent, and a
            // byte above 100 is shown as a full bar.
            progressBar.SetBinding(RangeBase.ValueProperty, new Binding("Progress"));
            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            var item = new FrameworkElementFactory(typeof(StackPanel));
            item.AppendChild(name);
            item.AppendChild(progressBar);
            Content = new ItemsControl
            {
                ItemsSource = ItemsToLoad,
                ItemTemplate = new DataTemplate { VisualTree = item },
                Width = 400,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // White with an alpha of 0x80, about half opaque, so the screen behind shows through.
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF));
        }

        /// <summary>The parts that are still loading.</summary>
        public ObservableCollection<LoadItem> ItemsToLoad { get; private set; }

        /// <summary>
        /// Names are not checked: a second start with the same name adds another item, and later
        /// reports and the end reach only the first.
        /// </summary>
        public void StartSubProgress(string identifier)
        {
            ItemsToLoad.Add(new LoadItem { Name = identifier });
        }

        public void ReportProgress(string identifier, byte current)
        {
            // A name that was never started is ignored.
            LoadItem item = ItemsToLoad.FirstOrDefault(loading => loading.Name == identifier);
            if (item != null)
            {
                item.Progress = current;
            }
        }

        public void EndSubProgress(string identifier, Exception e)
        {
            // Ending a name that is unknown or already ended does nothing.
            LoadItem item = ItemsToLoad.FirstOrDefault(loading => loading.Name == identifier);
            if (item != null)
            {
                ItemsToLoad.Remove(item);
            }
        }
    }
}
