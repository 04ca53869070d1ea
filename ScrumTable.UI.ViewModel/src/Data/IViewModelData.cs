/*
 * Common contract for view models that wrap a DomainBase item: exposing it, its Id, saving, and
 * change notification.
 */
using System.ComponentModel;
using ScrumTable.BL.DM.DataManagement;

namespace ScrumTable.UI.ViewModel.Data
{
    /// <summary>
    /// The covariant out T lets an IViewModelData&lt;Iteration&gt; be used where
    /// IViewModelData&lt;DomainBase&gt; is expected.
    /// </summary>
    public interface IViewModelData<out T> : INotifyPropertyChanged where T : DomainBase
    {
        T Original
        {
            get;
        }

        string Id { get; }

        void Save();
    }
}
