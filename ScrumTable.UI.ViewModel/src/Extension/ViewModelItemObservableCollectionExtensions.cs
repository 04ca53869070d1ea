/*
 * Merges freshly built scrum item view models into a kept observable collection and sorts
 * collections by stack rank. Sorting uses Ranking as the key, and the direction comes from the
 * configuration's IsStackRankDescending flag. That configuration is resolved lazily from the Unity
 * container of the application's main window and then cached in a static field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Unity;
using ScrumTable.Config.ConfigManagement;
using ScrumTable.UI.ViewModel.Data;

namespace ScrumTable.UI.ViewModel.Extension
{
    public static class ViewModelItemObservableCollectionExtensions
    {
        #region *** Variable Declaration ***
        private static ConfigManager _configManager;
        #endregion *** Variable Declaration ***



        /// <summary>
        /// The first read casts Application.Current.MainWindow to IAppScreen and resolves
        /// ConfigManager from its Container, so the main window must already exist and implement
        /// IAppScreen. Later reads reuse the cached instance.
        /// </summary>
        public static ConfigManager ConfigManager
        {
            get
            {
                if (_configManager == null)
                    _configManager = UnityContainerUtil.
                        Resolve<ConfigManager>(((IAppScreen)Application.Current.MainWindow).Container);

                return _configManager;
            }
        }

        
        /// <summary>
        /// newItems is copied into a new collection. On the first call containerItems is null, so
        /// the ref parameter is pointed at that copy. On later calls the copy is merged into the
        /// existing instance with UnionToLeft, so bindings that hold that instance keep it. Either
        /// way the result is sorted and returned.
        /// </summary>
        public static ObservableCollection<IScrumItemViewModel<DomainBase>> CombineList(
            IEnumerable<IScrumItemViewModel<DomainBase>> newItems, 
            ref ObservableCollection<IScrumItemViewModel<DomainBase>> containerItems)
        {
            var newCollection = new ObservableCollection<IScrumItemViewModel<DomainBase>>(newItems);

            // Combine list to property
            // Lazy instantiate
            if (containerItems == null)
                containerItems = newCollection;
            else
                containerItems.UnionToLeft(newCollection);
            SortDomainItems(containerItems);
             
            
            
            return containerItems;       
        }

        public static void SortDomainItems(this ObservableCollection<IScrumItemViewModel<DomainBase>> collection)
        {
            // The sort passes Ranking, the descending flag and BackEndId to Sort; the flag is read
            // from ConfigManager on each call.
            collection.Sort(x => x.Ranking, 
                            ConfigManager.Config.IsStackRankDescending,
                            item  => item.BackEndId);
        }

        /// <summary>
        /// Same sort as above, typed for user story view model collections.
        /// </summary>
        public static void SortDomainItems(this ObservableCollection<UserStoryViewModel> collection)
        {
            collection.Sort(x => x.Ranking,
                            ConfigManager.Config.IsStackRankDescending,
                            item => item.BackEndId);
        }

        /// <summary>
        /// The explicit cast routes the call to the Sort that works on
        /// ObservableCollection&lt;UserStoryViewModel&gt;.
        /// </summary>
        public static void SortDomainItems(this ObservableDomainCollection<UserStoryViewModel, UserStory> collection)
        {
            ((ObservableCollection<UserStoryViewModel>)collection).Sort(x => x.Ranking,
                            ConfigManager.Config.IsStackRankDescending,
                            item => item.BackEndId);
        }
    }
}
