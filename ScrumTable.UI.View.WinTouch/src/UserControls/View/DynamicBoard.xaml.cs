/*
 * Shows a board with one column per scrum state from the view model, and moves items between
 * states by touch drag and drop. Assigning Config stores the target config on the model and calls
 * CreateBoard. For each state, CreateBoard adds a column holding a drop-enabled list, bound to the
 * matching model collection, with a faded, rotated state name drawn over it. Dropping an item on a
 * column runs MoveItemTo, which checks the column's drop rule and then sets the item's State.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Unity;
using Microsoft.Surface.Presentation;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common;
using ScrumTable.Common.Collections;
using ScrumTable.Config;
using ScrumTable.Config.ElementManagement;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.View.WinTouch;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.View;

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
    /// <summary>
    /// Interaction logic for DynamicBoard.xaml
    /// </summary>
    public partial class DynamicBoard : ScrumUserControl
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public DynamicUiBoardViewModel Model
        {
            // Reads and writes the base ViewModel, cast to DynamicUiBoardViewModel; Unity injects
            // it through the setter.
            get { return (DynamicUiBoardViewModel)ViewModel; }
            set { ViewModel = value; }
        }

        public TargetConfig Config
        {
            get { return Model.Config; }
            // The model must be set before this setter runs, because the config is written to
            // Model first.
            set { Model.Config = value; CreateBoard(); }
        }

        public DynamicBoard()
        {
            InitializeComponent();
        }

        private static void MoveItemTo(object sender, SurfaceDragDropEventArgs e, ScrumState state)
        {
            // Asks the target column's own CanDragDrop rule, set in CreateBoard; any result other
            // than CanDrop rejects the drop.
            if (((SurfaceDragDropListBox)sender).CanDragDrop.Invoke(e.Cursor.Data) != CanDropResult.CanDrop)
            {
                return;
            }
            // The drop is ignored unless the cursor's effects include Move or Copy. If neither
            // flag is set, the masked value is zero.
            if ((e.Cursor.Effects & (DragDropEffects.Move | DragDropEffects.Copy)) <= 0)
            {
                return;
            }

            var vm = (IScrumItemViewModel<ScrumItemBase>)e.Cursor.Data;    

            // Only the item's state changes here. The list box does not insert the item itself,
            // because AddOnDrop is false.
            vm.State = state;
        }

        private void CreateBoard()
        {
            // Without a model there are no states, so no columns are built.
            if (Model == null) return;

            var i = 0;
            foreach (ScrumState state in Model.States)
            {
                RootGrid.ColumnDefinitions.Add(new ColumnDefinition());

                // One list box per state, laying out items in several rows and columns, each cell
                // sized from the configured ControlSize.
                var itemsControl = new SurfaceDragDropListBox
                                   {
                                           MultipleColumnsRows = true,
                                           IsItemSelectable = false,
                                           AllowDrop = true,
                                           AddOnDrop = false,
                                           MultipleColumnsRowsSize = new Size(Model.ConfigManager.Config.ControlSize.X,
                                                                              Model.ConfigManager.Config.ControlSize.Y)
                                       };

                Grid.SetColumn(itemsControl, i);

                RootGrid.Children.Add(itemsControl);

                var lblScrumState = new Label
                                    {
                                        FontSize = 60,
                                        FontWeight = FontWeights.Bold,
                                        Opacity = 0.25,
                                        AllowDrop = false,
                                        IsHitTestVisible = false,
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        LayoutTransform = new RotateTransform(90),
                                        Content = state.Name
                                    };

                // The label shares the list's column and sits at z-index 1, over the list. Because
                // IsHitTestVisible is false, touches pass through it to the list.
                Grid.SetColumn(lblScrumState, i);
                Panel.SetZIndex(lblScrumState, 1);
                RootGrid.Children.Add(lblScrumState);

                // Each lambda captures the state of its own column, so every column checks and
                // assigns its own state.
                ScrumState tempState = state;
                // The three checks are combined bitwise; a drop goes ahead only when the result
                // equals CanDropResult.CanDrop.
                itemsControl.CanDragDrop = (obj) => TaskViewModel.CanChangeState(obj, tempState) | UserStoryViewModel.CanChangeState(obj, tempState) | BugViewModel.CanChangeState(obj, tempState);
                
                itemsControl.ItemTemplate = new DataTemplate();
                // Every item in the column is rendered as a ScrumItemControl.
                itemsControl.ItemTemplate.VisualTree = new FrameworkElementFactory(typeof(ScrumItemControl));

                var stateValue = state;
                SurfaceDragDrop.AddDropHandler(itemsControl, (sender, e) => MoveItemTo(sender, e, stateValue));

                // Column i shows Model.Collections[i]; the third state, for example, binds
                // "Collections[2]". This relies on Collections being in the same order as States.
                BindingUtil.BindSourcePath(itemsControl, ItemsControl.ItemsSourceProperty, "Collections[" + i + "]", Model);

                i++;
            }
        }

    }
}
