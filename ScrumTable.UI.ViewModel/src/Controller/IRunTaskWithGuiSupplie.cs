/*
 * Contract for running work behind a loading bar, a save, or a user switch; each save-related
 * action receives the resulting SaveState.
 */
using System;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common.Monitoring;

namespace ScrumTable.UI.ViewModel.Controller {
    public interface IRunTaskWithGuiSupplie {
        /// <summary>
        /// The action receives an IDisposable and an import monitor, and the call itself returns an
        /// IDisposable.
        /// </summary>
        IDisposable RunTaskLoadingBar(Action<IDisposable, IDataImportMonitor> action);
        void RunSave(Action<SaveState> action);
        void ChangeUser(Action<SaveState> action, Member changeTo);
    }
}
