/*
 * Contract for the application's main screen, which exposes its Unity container, its rotation
 * state and its ConfigManager.
 */
using Unity;
using ScrumTable.Config.ConfigManagement;

namespace ScrumTable.UI.ViewModel
{
    public interface IAppScreen
    {
        /// <summary>
        /// ViewModelItemObservableCollectionExtensions resolves ConfigManager from this container,
        /// so it must be set before that lookup runs.
        /// </summary>
        IUnityContainer Container
        {
            get;
            set;
        }

        bool IsRotated
        {
            get;
        }

        ConfigManager ConfigManager
        {
            get;
        }
    }
}
