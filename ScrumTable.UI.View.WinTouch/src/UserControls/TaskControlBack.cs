/*
 * Shows an editor for every field of the task in its DataContext and saves the task when the
 * control is released. Each new DataContext rebuilds the editor from the fields of the task's item
 * type. On release, the task is saved only if it is not yet disposed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ScrumTable.Config.ElementManagement;
using ScrumTable.UI.View.WinTouch.Util;
using ScrumTable.UI.ViewModel;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// The back side of a task: all fields of the task to edit; changes are saved when the back
    /// side is closed.
    /// </summary>
    public class TaskControlBack : ScrumUserControl
    {
        public TaskControlBack()
        {
            DataContextChanged += (sender, e) => CreateFields();
        }

        protected override void ReleaseManagedResources()
        {
            var task = DataContext as TaskViewModel;
            if (task != null && !task.IsDisposed)
            {
                task.Original.Save();
            }
            base.ReleaseManagedResources();
        }

        private void CreateFields()
        {
            var task = DataContext as TaskViewModel;
            if (task == null)
            {
                Content = null;
                return;
            }
            // The layout is built here with one element per field, named after it, in the order of
            // the item type's field list. CreateDynamicPart turns it into the editor.
            var layout = new UiElementConfig { Name = "Task" };
            foreach (var field in task.Original.ItemType.FieldMeta)
            {
                layout.Children.Add(new UiElementBase { Name = field.Name });
            }
            Content = new ScrollViewer { Content = CreateDynamicUiFactory.CreateDynamicPart(task, layout, false) };
        }
    }
}
