using System;

namespace ScrumTable.Common
{
    /// <summary>
    /// Runs the given action when it is disposed, so a using block can undo what it began.
    /// </summary>
    public sealed class DisposeAction : IDisposable
    {
        private Action _onDispose;

        public DisposeAction(Action onDispose)
        {
            PreCondition.AssertNotNull(onDispose, "onDispose");
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            Action onDispose = _onDispose;
            _onDispose = null;
            if (onDispose != null) { onDispose(); }
        }
    }
}
