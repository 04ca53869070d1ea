/*
 * Lets the user pick a report, builds an input control for each of its parameters, and shows the
 * report image for the chosen values. Selecting a report rebuilds SelectedValues and the parameter
 * panel, seeding each value from the field default or the stored report config; the controls bind
 * back into SelectedValues by field name. ShowImage posts the non-null values to the report's
 * path, saves them through the element manager, and in select mode runs the model's select
 * command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Collections;
using ScrumTable.UI.View.Converter;
using ScrumTable.UI.View.CustomControl;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.ViewModel.Tools;

namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    /// <summary>
    /// Interaktionslogik für WpfReportSelector.xaml
    /// </summary>
    public partial class WpfReportSelector
    {
        /// <summary>
        /// Keyed by field name; a new dictionary is created on each report selection before the
        /// controls that bind into it are built.
        /// </summary>
        public Dictionary<string, NamedValue> SelectedValues { get; set; }

        [Unity.Dependency]
        public ViewModelReportSelector Model
        {
            get
            {
                return (ViewModelReportSelector)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public bool IsSelectMode { get; set; }

        public WpfReportSelector()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        } 

        #region Implementation

        protected override void ReleaseManagedResources()
        {
            this.Content = null;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself, so the handler runs at most once.
            this.Loaded -= OnLoaded;
        }

        #endregion

        private void OnReportListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var report = ReportList.SelectedItem as Report;
            PropertyGrid.Children.Clear();

            // Cleared before the null check, so deselecting a report leaves an empty panel and no
            // values.
            SelectedValues = new Dictionary<string, NamedValue>();
            if (report == null) return;

            var wpanel = new WrapPanelAlignAnimated();
            foreach (var def in report.FieldMeta)
            {
                var config = Model.ElementManager.GetReport(report.Name);
                SetDefaultValue(def, config);

                // Fields with allowed values get a combo box, other DateTime fields a date picker,
                // and any other field no control, though its default still stays in
                // SelectedValues.
                if (def.AllowedValuesTyped.Count() > 0)
                {
                    var combo = new ComboBox
                                    {
                                        ItemTemplate = Resources["ComboBoxDataTemplate"] as DataTemplate,
                                        Style = FindResource("SurfaceComboBoxStyleCustom") as Style
                                    };
                    BindingUtil.BindSourcePath(combo, ItemsControl.ItemsSourceProperty, "AllowedValues", def, BindingMode.OneWay);
                    BindingUtil.BindSourcePath(combo, Selector.SelectedItemProperty, "SelectedValues[" + def.Name + "]", this);
                    var group = new GroupBox() {Header = def.DisplayName, Content = combo, BorderThickness = new Thickness(0)};
                    wpanel.Children.Add(group);
                }
                else if (def.FieldTypeName == "DateTime")
                {
                    var datePicker = new DatePicker();
                    // The converter turns the stored NamedValue into a DateTime and back, since
                    // the binding is two-way.
                    BindingUtil.BindSourcePath(datePicker, DatePicker.SelectedDateProperty, "SelectedValues[" + def.Name + "]", this, new ConvertNamedValueToDateTime(), null, BindingMode.TwoWay);
                    var group = new GroupBox() {Header = def.DisplayName, Content = datePicker,};
                    wpanel.Children.Add(group);
                }
            }

            // Renders the report right away with the seeded values.
            ShowImage();

            PropertyGrid.Children.Add(wpanel);
        }

        private void SetDefaultValue(DomainMeta<NamedValue> def, Config.ElementManagement.ReportConfig config)
        {
            SelectedValues[def.Name] = def.DefaultValueTyped;
            if(config != null)
            {
                var parameter = config.Parameter.FirstOrDefault(x => x.Left == def.Name);
                // A stored parameter overrides the default only when its Left equals the field
                // name.
                if(parameter != null)
                {
                    // The stored Right is matched against the allowed values; if none has that
                    // Value, the entry becomes null and ShowImage leaves it out.
                    if (!def.AllowedValues.IsEmpty())
                        SelectedValues[def.Name] = def.AllowedValuesTyped.FirstOrDefault(x => x.Value == parameter.Right);
                    else if(parameter.Right != null)
                        SelectedValues[def.Name] = new NamedValue(def.Name, parameter.Right);
                }
            }
        }

        private void OnGenerateClick(object sender, RoutedEventArgs e)
        {
            ShowImage();
        }

        private void ShowImage()
        {
            var report = ReportList.SelectedItem as Report;
            if (report == null) return;

            // Drops null entries and sends each field name with its NamedValue's Value.
            var values =
                SelectedValues.Where(value => value.Value != null).Select(
                    value => new Pair<string, string>(value.Key, value.Value.Value)).ToList();
            string postParameter = report.ToPostCommandArguments(values);
            AsyncImage.WebPostWebPair = new Pair<Uri, string>(report.FullPath, postParameter);
            // Saves the same pairs under the report name, so SetDefaultValue can restore them the
            // next time this report is selected.
            Model.ElementManager.SetReport(report.Name, values);

            if (IsSelectMode && Model.SelectReportCommand.CanExecute(ReportList.SelectedItem))
                Model.SelectReportCommand.Execute(ReportList.SelectedItem);
        }
    }
}
