/*
 * Builds the touch editing UI for one scrum item from a tree of UI configuration entries and binds
 * each editor to a field of the item's view model. CreateDynamicPart makes a factory instance that
 * holds the layout flag, then walks the tree recursively. Leaf entries become labelled field
 * editors, and inner entries become titled panels holding their children. GetControl picks each
 * editor from the field's suggested values and data type. CreateMemoParts reuses the same editor
 * choice to put memo fields into tabs. The single flag switches every container between group
 * boxes in wrap panels and plain vertical stacks.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Data;
using ScrumTable.Config;
using ScrumTable.Config.ElementManagement;
using ScrumTable.UI.View.Converter;
using ScrumTable.UI.View.CustomControl;
using ScrumTable.UI.View.Rule;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.View.WinTouch.CustomControl;
using ScrumTable.UI.View.WinTouch.UserControls;
using ScrumTable.UI.View.WinTouch.UserControls.HtmlRichText.Controls;
using ScrumTable.UI.ViewModel;
using TextBox = System.Windows.Controls.TextBox;

namespace ScrumTable.UI.View.WinTouch.Util
{
    public class CreateDynamicUiFactory
    {
        /// <summary>
        /// Set only through the object initializer in CreateDynamicPart. Every instance method
        /// reads it while one tree is built.
        /// </summary>
        private bool _showGroupStyle = true;

        /// <summary>
        /// Gives null when the item type has no field of that name, and callers skip null entries.
        /// The result is a DynamicErrorControl wrapping the label and editor and named after the
        /// field.
        /// </summary>
        public FrameworkElement GetStackedControl(IScrumItemViewModel<ScrumItemBase> model, string fieldName)
        {
            var field = GetMetaField(model, fieldName);
            if (field == null)
            {
                return null;
            }
            var control = GetControl(model, field);

            Panel panel;
            if (_showGroupStyle)
            {
                // The chained assignment fixes the editor at 80 units beside a 70-unit label.
                // Every row in a wrap column then has the same width.
                control.MaxWidth = control.MinWidth = control.Width = 80;
                panel = new StackPanel { Orientation = Orientation.Horizontal, MaxHeight = 40, Margin = new Thickness(0, 1, 0, 1) };
                panel.Children.Add(new Label { Content = field.DisplayName, Width = 70, MaxHeight = 40 });
                panel.Children.Add(control);
            }
            else
            {
                // The editor is added last, so LastChildFill stretches it over the width left
                // after the 90-unit label.
                panel = new DockPanel { LastChildFill = true, Margin = new Thickness(0, 5, 0, 0) };
                var label = new Label { Content = field.DisplayName, Width = 90, MaxHeight = 40, Padding = new Thickness(0, 5, 5, 5) };
                DockPanel.SetDock(label, Dock.Left);
                panel.Children.Add(label);
                DockPanel.SetDock(control, Dock.Right);
                panel.Children.Add(control);
            }
            return new DynamicErrorControl(panel, model, field.Name) { Name = field.Name };
        }

        private static DomainMeta GetMetaField(IScrumItemViewModel<ScrumItemBase> model, string fieldName)
        {
            // A null result means the field is unknown; GetStackedControl and CreateMemoParts both
            // check for it.
            return model.Original.ItemType.FieldMeta.TryGetByName(fieldName);
        }

        private static Control GetControl(IScrumItemViewModel<ScrumItemBase> model, DomainMeta field)
        {
            Control control;
            // A field with suggested values gets a ValueSelector, which is given the model and
            // field metadata directly. No binding, rule or converter is set up in this branch.
            if (!field.SuggestedValues.IsEmpty())
            {
                control = new ValueSelector { SelectedItem = model, DomainMeta = field };
            }
            else
            {
                // The rule and the converter are both built from the field's type, and the
                // converter maps between that type and object. Each branch below wraps the
                // converter together with the control it binds.
                var changeValidation = new ChangeConvertTypeRule { Type = field.FieldType };
                IValueConverter converter = new ConverterGenerics
                {
                    TargetType = typeof(object),
                    SourceType = field.FieldType
                };
                switch (field.FieldTypeFormat)
                {
                    case DataType.Integer:
                        control = new DigitBox();
                        converter = new ConverterUpdatePreventerFocusedElement(control, converter);
                        // The path indexes the model by field name, so a field named Title binds
                        // to "[Title]".
                        BindingUtil.BindSourcePath(control, TextBox.TextProperty, "[" + field.Name + "]", model, converter,
                            changeValidation);
                        control.Padding = new Thickness(5, 5, 5, 5);
                        control.VerticalContentAlignment = VerticalAlignment.Center;
                        break;
                    case DataType.OldRichText:
                    case DataType.Html:
                    case DataType.XmlData:
                        control = new RichTextEditor();
                        converter = new ConverterUpdatePreventerFocusedElement(control, converter);
                        BindingUtil.BindSourcePath(control, RichTextEditor.TextProperty, "[" + field.Name + "]", model,
                            converter, changeValidation);
                        break;
                    case DataType.String:
                    case DataType.Text:
                    case DataType.PlainText:
                    // The position of default among the cases has no effect in C#. Boolean,
                    // Decimal, Double and Float still reach their own branches.
                    default:
                        // Any other value (a date, a path, a pick list without values, ...) is
                        // edited as its text.
                        control = new SurfaceTextBox();
                        converter = new ConverterUpdatePreventerFocusedElement(control, converter);
                        BindingUtil.BindSourcePath(control, TextBox.TextProperty, "[" + field.Name + "]", model, converter,
                            changeValidation);
                        break;
                    case DataType.Boolean:
                        control = new SurfaceCheckBox();
                        converter = new ConverterUpdatePreventerFocusedElement(control, converter);
                        BindingUtil.BindSourcePath(control, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                            "[" + field.Name + "]", model, converter, changeValidation);
                        break;
                    case DataType.Decimal:
                    case DataType.Double:
                    case DataType.Float:
                        control = new DigitBox();
                        converter = new ConverterUpdatePreventerFocusedElement(control, converter);
                        BindingUtil.BindSourcePath(control, TextBox.TextProperty, "[" + field.Name + "]", model, converter,
                            changeValidation);
                        control.Padding = new Thickness(5, 5, 5, 5);
                        break;
                }
            }
            // Applies to every editor, including the ValueSelector.
            control.Margin = new Thickness(3, 0, 3, 0);
            return control;
        }

        public static UIElement CreateDynamicPart(IScrumItemViewModel<ScrumItemBase> model, UiElementConfig uiSetting,
                                                  bool showGroupStyle = true)
        {
            if (model == null || model.Original == null)
            {
                return null;
            }
            // Each call gets its own instance, so the layout flag of one build never reaches
            // another.
            var f = new CreateDynamicUiFactory { _showGroupStyle = showGroupStyle };
            var result = f.CreateFirstGroup(model, uiSetting);
            return result;
        }

        public static UIElement CreateMemoParts(IScrumItemViewModel<ScrumItemBase> model, UiElementConfig uiSetting)
        {
            if (model == null || model.Original == null)
            {
                return null;
            }
            // A null or empty memo list gives null, and so does a null or missing model or
            // Original above.
            if (uiSetting.MemoFields != null && uiSetting.MemoFields.Count > 0)
            {
                var tabControl = new TabControl();
                tabControl.IsTabStop = false;
                tabControl.Padding = new Thickness();
                foreach (var prop in uiSetting.MemoFields)
                {
                    var tabItem = new TabItem { IsTabStop = false, Padding = new Thickness(0) };
                    var field = GetMetaField(model, prop);
                    // One unknown memo field ends the whole build with null, and the tabs already
                    // made are dropped.
                    if (field == null)
                    {
                        return null;
                    }
                    tabItem.Header = field.DisplayName;
                    var control = GetControl(model, field);
                    // Only text boxes become multi-line with wrapping; the other editors are used
                    // unchanged.
                    if (control is SurfaceTextBox)
                    {
                        ((SurfaceTextBox)control).AcceptsReturn = true;
                        ((SurfaceTextBox)control).TextWrapping = TextWrapping.Wrap;
                    }
                    ScrollViewer.SetVerticalScrollBarVisibility(control, ScrollBarVisibility.Auto);
                    tabItem.Content = control;
                    tabControl.Items.Add(tabItem);
                }
                return tabControl;
            }
            return null;
        }

        #region private

        /// <summary>
        /// Splits the top-level entries into two kinds. Nested groups go straight into the returned
        /// container. Single field rows are collected under a "Values" panel.
        /// </summary>
        private FrameworkElement CreateFirstGroup(IScrumItemViewModel<ScrumItemBase> model, UiElementConfig uiSetting)
        {
            Panel editContainer;
            if (!_showGroupStyle)
            {
                editContainer = new StackPanel { Orientation = Orientation.Vertical };
            }
            else
            {
                editContainer = new WrapPanel { Orientation = Orientation.Vertical };
            }
            // This is the same object as editContainer and is already the content of the "Values"
            // panel.
            var subContainer = editContainer;
            var headPanel = CreatePanelContainer("Values", subContainer);
            Panel alignedEditContainer;
            if (!_showGroupStyle)
            {
                alignedEditContainer = new StackPanel { Orientation = Orientation.Vertical };
            }
            else
            {
                alignedEditContainer = new WrapPanelAlignAnimated { Orientation = Orientation.Vertical };
            }
            var firstGroup = alignedEditContainer;
            foreach (var child in uiSetting.Children)
            {
                var d = CreateTreeGroup(model, child);
                if (d != null)
                {
                    // The type tested matches what CreatePanelContainer returns in each style, so
                    // a built group is recognised by it. A field row is a DynamicErrorControl and
                    // fails the test. For example, a leaf "State" followed by a group "Effort"
                    // puts the State row into the "Values" panel and the Effort box directly into
                    // the result.
                    if (_showGroupStyle ? d is GroupBox : d is StackPanel)
                    {
                        firstGroup.Children.Add(d);
                    }
                    else
                    {
                        subContainer.Children.Add(d);
                    }
                }
            }
            //hide container
            if (subContainer.Children.Count > 0)
            {
                // Added after the loop, so the "Values" panel comes after all groups. It is left
                // out entirely when no top-level entry produced a field row.
                firstGroup.Children.Add(headPanel);
            }
            return firstGroup;
        }

        /// <summary>
        /// Group style gives a GroupBox with the header. The plain style gives a stack with a bold
        /// title label styled by the "ContentTitleLabel" application resource, 20 units below the
        /// previous content. WPF's FindResource throws if that resource is absent.
        /// </summary>
        private FrameworkElement CreatePanelContainer(string header, FrameworkElement subContainer)
        {
            if (_showGroupStyle)
            {
                return new GroupBox { Header = header, Content = subContainer, Foreground = Brushes.Black };
            }
            var retValue = new StackPanel { Margin = new Thickness(0, 20, 0, 0) };
            retValue.Children.Add(new Label { Content = header, FontWeight = FontWeights.Bold, Style = Application.Current.FindResource("ContentTitleLabel") as Style });
            retValue.Children.Add(subContainer);
            return retValue;
        }

        /// <summary>
        /// Recurses depth-first in configuration order. An entry without children is a field, and
        /// any other entry becomes a titled container of its children's results.
        /// </summary>
        private FrameworkElement CreateTreeGroup(IScrumItemViewModel<ScrumItemBase> model, UiElementBase uiSetting)
        {
            if (uiSetting.Children == null || uiSetting.Children.Count == 0)
            {
                // The entry's name is used as the field name. An unknown field yields null, and
                // the parent skips it.
                return GetStackedControl(model, uiSetting.Name);
            }
            Panel subContainer;
            if (!_showGroupStyle)
            {
                subContainer = new StackPanel { Orientation = Orientation.Vertical };
            }
            else
            {
                subContainer = new WrapPanel { Orientation = Orientation.Vertical };
            }
            foreach (var child in uiSetting.Children)
            {
                var d = CreateTreeGroup(model, child);
                if (d != null)
                {
                    subContainer.Children.Add(d);
                }
            }
            // The container is still returned when no child produced a control, so an empty titled
            // group appears.
            var retValue = CreatePanelContainer(uiSetting.Name, subContainer);
            return retValue;
        }

        #endregion
    }
}
