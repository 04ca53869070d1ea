/*
 * Shows the back side of a scrum item. When the data context changes, it picks the matching back
 * control for user stories, bugs or tasks. ShowItem creates such a control for an item and adds it
 * to the main screen as a scattered item, titled with the item's back-end id. Its frame is bound
 * to an error color that follows the item's synchronization errors.
 */
using System.Windows;
using System.Windows.Data;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.UI.View.Converter;
using ScrumTable.UI.View.Util;
using ScrumTable.UI.ViewModel;
using ScrumTable.Common.Unity;
using Unity;

namespace ScrumTable.UI.View.WinTouch.UserControls {
   public class ScrumItemControlBack : ScrumUserControl {
     public ScrumItemControlBack() {
       DataContextChanged += OnDataContextChanged;
     }

     private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
       // Checks run in this order; a context matching none of the three types leaves the current
       // content in place.
       if (DataContext is UserStoryViewModel) {
         Content = new UserStoryControlBack { DataContext = DataContext };
         return;
       }

       if (DataContext is BugViewModel) {
         Content = new BugControlBack { DataContext = DataContext };
         return;
       }

       if (DataContext is TaskViewModel) {
         Content = new TaskControlBack { DataContext = DataContext };
       }
     }

     public static void ShowItem(IScrumItemViewModel<DomainBase> scrumItem, Point position) {
       AppScreen mainWindow = (AppScreen) Application.Current.MainWindow;
       // A BackEndId of "42" gives " ( #42 )"; "-1" gives an empty title.
       string title = scrumItem.BackEndId != "-1" ? " ( #" + scrumItem.BackEndId + " )" : "";
       var currentUserControl = new ScrumItemControlBack {
         VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Left, DataContext = scrumItem
       };
       // One-way binding of HasSynchronizationErrors through a converter to an error color, passed
       // along with the scattered item.
       var eventBinding = BindingUtil.CreateBindSourcePath("HasSynchronizationErrors", scrumItem,
         new ConverterErrorBoolToErrorColor(), BindingMode.OneWay);

       var scatteredItemControl = mainWindow.GetUnityContainer().Resolve<AppScreen>();
       // The position is relative to the main window and is converted to screen coordinates before
       // the item is placed.
       scatteredItemControl.AddScatteredItem(currentUserControl, mainWindow.PointToScreen(position), true, false,
         title, false, true, eventBinding, null);
     }
   }
}
