/*
 * Builds a card from its data context's Name and AssignedMember.Name. Mouse and touch input go to
 * the same two helpers. A drag helper receives presses and moves. A click counter shows the item's
 * back side on a second quick press at the same place, at the card's position in the main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.View.WinTouch.Util;
using ScrumTable.UI.ViewModel;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// The card of a story, task or bug on a board: its name and assigned member; it can be
    /// dragged to another column, and a double tap shows its back side.
    /// </summary>
    public class ScrumItemControl : UserControl
    {
        private readonly DrapDropUtil _dragDrop;
        /// <summary>
        /// Shared by mouse and touch presses, which count toward the same double tap.
        /// </summary>
        private readonly ClickUtil _click = new ClickUtil(2);

        public ScrumItemControl()
        {
            _dragDrop = new DrapDropUtil(this);
            var name = new TextBlock { FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
            name.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            var member = new TextBlock();
            // Shows nothing while the item has no assigned member.
            member.SetBinding(TextBlock.TextProperty, new Binding("AssignedMember.Name"));
            var panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(name);
            panel.Children.Add(member);
            Content = new Border { Child = panel, BorderThickness = new Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray, Background = System.Windows.Media.Brushes.White };
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // The drag helper records the press first, and then the press counts toward a double
            // tap; every press passes through both, mouse or touch.
            _dragDrop.InputDown(e);
            ShowBackOnDoubleClick(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            // The callback run when a drag starts does nothing here.
            _dragDrop.InputMoved<ScrumItemControl, ScrumItemControl>(e, started => { });
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            base.OnPreviewTouchDown(e);
            _dragDrop.InputDown(e);
            ShowBackOnDoubleClick(e);
        }

        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            base.OnPreviewTouchMove(e);
            _dragDrop.InputMoved<ScrumItemControl, ScrumItemControl>(e, started => { });
        }

        private void ShowBackOnDoubleClick(InputEventArgs e)
        {
            // Cards whose data context is not such a view model never show a back side.
            var item = DataContext as IScrumItemViewModel<DomainBase>;
            if (item != null && _click.IsClickInTimeAndPlace(e))
            {
                // The card's top left corner in main window coordinates, so the back side opens
                // where the card lies.
                ScrumItemControlBack.ShowItem(item, TranslatePoint(new Point(), Application.Current.MainWindow));
            }
        }
    }
}
