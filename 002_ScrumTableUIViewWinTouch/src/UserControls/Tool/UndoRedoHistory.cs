using System.Windows.Controls;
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
        private readonly ListBox _undo = new ListBox { MinHeight = 100 };
        private readonly ListBox _redo = new ListBox { MinHeight = 100 };

        public UndoRedoHistory()
        {
            var undo = new SurfaceButton { Content = "Undo" };
            undo.Click += (sender, e) => { Model.ScrumData.DataContext.UndoManager.Undo(); Show(); };
            var redo = new SurfaceButton { Content = "Redo" };
            redo.Click += (sender, e) => { Model.ScrumData.DataContext.UndoManager.Redo(); Show(); };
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

        private void Show()
        {
            if (Model == null || Model.ScrumData.DataContext == null)
            {
                return;
            }
            _undo.ItemsSource = Model.ScrumData.DataContext.UndoManager.UndoStack;
            _redo.ItemsSource = Model.ScrumData.DataContext.UndoManager.RedoStack;
            _undo.Items.Refresh();
            _redo.Items.Refresh();
        }
    }
}
