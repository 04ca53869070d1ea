/*
 * Shows the undo and redo stacks of the connected data source's UndoManager in two lists, each
 * under a label and above its button. A button applies Undo or Redo to that manager and then shows
 * both stacks again. The lists get the stacks through ItemsSource and are refreshed only after a
 * change and when the control is loaded. Without a data source, nothing is shown or changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ScrumTable.BL.DM.DataManagement.Tracking;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.UI.ViewModel.Tools;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    /// <summary>
    /// The changes that can be undone and redone, with the buttons to do so.
    /// </summary>
    public class UndoRedoHistory : ScrumUserControl
    {
        private readonly ListBox _undo = new ListBox { MinHeight = 100, ItemTemplate = CreateEditTemplate() };
        private readonly ListBox _redo = new ListBox { MinHeight = 100, ItemTemplate = CreateEditTemplate() };

        public UndoRedoHistory()
        {
            var undo = new SurfaceButton { Content = "Undo" };
            undo.Click += (sender, e) => Change(manager => manager.Undo());
            var redo = new SurfaceButton { Content = "Redo" };
            redo.Click += (sender, e) => Change(manager => manager.Redo());
            var panel = new StackPanel();
            panel.Children.Add(new Label { Content = "Undo" });
            panel.Children.Add(_undo);
            panel.Children.Add(undo);
            panel.Children.Add(new Label { Content = "Redo" });
            panel.Children.Add(_redo);
            panel.Children.Add(redo);
            Content = panel;
            Loaded += (sender, e) => Show();
        }

        [Dependency]
        public UndoRedoHistoryViewModel Model
        {
            get { return (UndoRedoHistoryViewModel)ViewModel; }
            set { ViewModel = value; }
        }

        /// <summary>
        /// An edit shows the name of its element and its cause.
        /// </summary>
        private static DataTemplate CreateEditTemplate()
        {
            // The template lays out one TextBlock per bound property in a row. Each text gets a
            // right margin of 5, so the element name and the cause stay apart.
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            foreach (string path in new[] { "ElementName", "Cause" })
            {
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(path));
                text.SetValue(MarginProperty, new Thickness(0, 0, 5, 0));
                panel.AppendChild(text);
            }
            return new DataTemplate { VisualTree = panel };
        }

        /// <summary>
        /// Undoes or redoes where a data source is connected; on the start screen there is nothing
        /// to change.
        /// </summary>
        private void Change(Action<UndoManager> change)
        {
            if (Model.ScrumData.DataContext != null)
            {
                // Show runs after the change so both lists are read again and the moved edit
                // appears in the other list.
                change(Model.ScrumData.DataContext.UndoManager);
                Show();
            }
        }

        private void Show()
        {
            // With no view model or no data source, the lists keep whatever they showed before.
            if (Model == null || Model.ScrumData.DataContext == null)
            {
                return;
            }
            _undo.ItemsSource = Model.ScrumData.DataContext.UndoManager.UndoStack;
            _redo.ItemsSource = Model.ScrumData.DataContext.UndoManager.RedoStack;
            // Refresh is needed because setting the same stack again as ItemsSource is no change
            // of the property, so the items would not be read again.
            _undo.Items.Refresh();
            _redo.Items.Refresh();
        }
    }
}
