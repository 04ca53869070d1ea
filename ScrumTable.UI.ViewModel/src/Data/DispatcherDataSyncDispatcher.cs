/*
 * Passes actions to a WPF Dispatcher so they run on its thread: BeginInvoke queues one and returns
 * at once, while Invoke waits until it has finished.
 */
using System;
using System.Windows.Threading;
using ScrumTable.Common;
using ScrumTable.Common.Threading;

namespace ScrumTable.UI.ViewModel.Data
{
    /// <summary>
    /// Runs the data layer's actions on the thread of the user interface.
    /// </summary>
    public class DispatcherDataSyncDispatcher : IDataSyncDispatcher
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherDataSyncDispatcher(Dispatcher dispatcher)
        {
            PreCondition.AssertNotNull(dispatcher, "dispatcher");
            _dispatcher = dispatcher;
        }

        public void BeginInvoke(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        public void Invoke(Action action)
        {
            // On the dispatcher's own thread the action runs at once; from any other thread the
            // caller blocks until the dispatcher has run it.
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }
    }
}
