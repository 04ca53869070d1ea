/*
 * Back side of a user story card for a Surface touch screen. The constructor can load a custom
 * attribute grid from XAML. Data context changes clear and rebuild the property and memo parts,
 * but a story that is detached and then reattached keeps its parts. Buttons add a task card or an
 * ink attachment, and dropping a number poker card sets the story points. Releasing resources
 * saves the underlying story.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Microsoft.Surface;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.View.WinTouch.Util;
using ScrumTable.UI.View.WinTouch.UserControls.Tool;

namespace ScrumTable.UI.View.WinTouch.UserControls
{
    /// <summary>
    /// Interaction logic for UserStoryControlBack.xaml
    /// </summary>
    public partial class UserStoryControlBack : ScrumUserControl
    {
        /// <summary>
        /// Id of the story that was last detached (DataContext set to null). It is cleared when a
        /// different story is attached afterwards.
        /// </summary>
        private string _oldContextId;

        public UserStoryControlBack()
        {
            InitializeComponent();

            // Initialisiert die Attributgrid
            string xaml = GuiLoader.GetCustomGuiFor("UserStoryControlBack");
            if (xaml != null)
            {
                var tempElement = (FrameworkElement)XamlReader.Parse(xaml);
                // Measuring with unbounded space yields the element's natural height, and the
                // attribute row is sized to that height.
                tempElement.Measure(new Size(double.MaxValue, double.MaxValue));
                this.AttributRow.Height = new GridLength(tempElement.DesiredSize.Height);
                // Filling PropertyPart here means the first data context assignment keeps this
                // custom grid, because parts are only rebuilt when PropertyPart is empty.
                this.PropertyPart.Content = tempElement;
            }

            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;
        }

        #region Release resources
        protected override void ReleaseManagedResources()
        {
            UserStoryViewModel vm = this.DataContext as UserStoryViewModel;
            if (vm != null && vm.IsDisposed == false)
            {
                // The domain story is saved only while its view model is still undisposed.
                vm.Original.Save();
            }
            base.ReleaseManagedResources();
        }
        #endregion Release resources

        #region Click event handler
        
        private void OnAddTaskClick(object sender, RoutedEventArgs e)
        {
            // The new task card is scattered at the screen position of the clicked element's
            // top-left corner (0,0).
            if (this.DataContext is UserStoryViewModel)
            {
                // Create Task
                Task dm = ((UserStoryViewModel)this.DataContext).Original.Tasks.AddNew();
                // create frontend
                var billet = new TaskControlBack { DataContext = new TaskViewModel(dm) };
                ((AppScreen)System.Windows.Application.Current.MainWindow).AddScatteredItem(billet, ((UIElement)e.OriginalSource).PointToScreen(new Point(0, 0)), true);
            }
        }

        #endregion Click event handler

        #region Private event handler

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Title.SelectAll(); // selektiert den gesamten Inhalt
            this.Title.Focus(); // setzt den Cursor in das Textfeld
            // Unsubscribing makes the select-and-focus happen only on the first load.
            Loaded -= OnLoaded;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Den Inhalt der Teile wird gelöscht wenn der DataContext geändert wurde
            if (e.NewValue != null && e.OldValue != null && e.NewValue != e.OldValue)
            {
                // Switching directly from one story to another discards the old story's parts.
                this.PropertyPart.Content = null;
                this.MemoPart.Content = null;
            }
            else if (_oldContextId != null && e.OldValue == null && e.NewValue != null)
            {
                // A story is being reattached after a detach. Parts are dropped only if it is a
                // different story from the one detached.
                if (((UserStoryViewModel)e.NewValue).Id != _oldContextId)
                {
                    this.PropertyPart.Content = null;
                    this.MemoPart.Content = null;
                    _oldContextId = null;
                }
            }
            else if (e.NewValue == null && e.OldValue != null)
            {
                // On detach the parts are kept and the story's id is remembered for comparison on
                // reattach.
                _oldContextId = ((UserStoryViewModel)e.OldValue).Id;
            }

            // Die Inhalte der Teile wird neu erstellt wenn diese noch keinen haben
            if (this.PropertyPart.Content == null)
            {
                // Rebuilt only when empty. If DataContext is not a UserStoryViewModel, the
                // factories receive null.
                this.PropertyPart.Content = CreateDynamicUiFactory.CreateDynamicPart(this.DataContext as UserStoryViewModel, ElementManager.ElementConfig.StoryElement, true);
                this.MemoPart.Content = CreateDynamicUiFactory.CreateMemoParts(this.DataContext as UserStoryViewModel, ElementManager.ElementConfig.StoryElement);
            }
        }

        private void OnAddAttachmentClick(object sender, RoutedEventArgs e)
        {
            // Create frontend
            if (this.DataContext is UserStoryViewModel)
            {
                ScrumInkCanvas.CreateAndShowInkCanvas(DataContext as UserStoryViewModel, null);
            }
        }

        private void OnAttachmentSelected(object sender, SelectionChangedEventArgs e)
        {
            ScrumInkCanvas.ShowSelectedAttachment((ListBox)sender);
        }

        private void OnDropControlRoot(object sender, SurfaceDragDropEventArgs e)
        {
            var card = e.Cursor.Data as ScrumPokerCard;
            // Other drag data and non-number card types are ignored.
            if (card == null || card.CardType != ScrumPokerCardType.Number)
                return;
            ((UserStoryViewModel)DataContext).StoryPoints = card.Number;
        }
        
        #endregion Private event handler
    }
}
