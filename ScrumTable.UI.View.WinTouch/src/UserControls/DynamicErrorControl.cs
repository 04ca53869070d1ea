/*
 * Wraps a field's edit control in a border and turns the border red while the model's item holds a
 * synchronization error for that field. The check runs once at construction and again on every
 * property change the model reports.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// The edit control of one field of a work item, framed red while the data source refuses
    /// the field's value.
    /// </summary>
    public class DynamicErrorControl : ContentControl
    {
        private readonly IScrumItemViewModel<ScrumItemBase> _model;
        private readonly string _fieldName;

        public DynamicErrorControl(UIElement content, IScrumItemViewModel<ScrumItemBase> model, string fieldName)
        {
            // The border is always two wide and only its brush changes, so marking an error does
            // not move the content.
            Content = new Border { Child = content, BorderThickness = new Thickness(2) };
            _model = model;
            _fieldName = fieldName;
            var changes = model as INotifyPropertyChanged;
            if (changes != null)
            {
                changes.PropertyChanged += (sender, e) => ShowError();
            }
            ShowError();
        }

        private void ShowError()
        {
            // Errors without a field are ignored, and the rest are matched to this control by
            // field name.
            bool hasError = _model.Original.SynchronizationErrors.Any(error => error.Field != null && error.Field.Name == _fieldName);
            ((Border)Content).BorderBrush = hasError ? Brushes.Red : Brushes.Transparent;
        }
    }
}
