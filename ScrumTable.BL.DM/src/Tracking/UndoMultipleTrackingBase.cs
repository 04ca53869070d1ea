using System;
using ScrumTable.Common;

namespace ScrumTable.BL.DM.DataManagement.Tracking
{
    /// <summary>
    /// Collects edits: each goes to the current level, or, while an action is captured, into one
    /// command of that action, which is undone and redone as a whole.
    /// </summary>
    public abstract class UndoMultipleTrackingBase
    {
        private UndoMultipleTrackingCommandBase _capture;

        /// <summary>
        /// Captures the edits made until the result is disposed as one action of the given name;
        /// the actions run before and after the action is undone or redone.
        /// </summary>
        public IDisposable CaptureUndoRedoAction(string actionName, Action doBeforeUndoRedo = null, Action doAfterUndoRedo = null)
        {
            if (_capture != null)
            {
                return _capture.CaptureUndoRedoAction(actionName, doBeforeUndoRedo, doAfterUndoRedo);
            }

            UndoMultipleTrackingCommandBase capture = CreateMultipleTrackingCommand(actionName, doBeforeUndoRedo, doAfterUndoRedo);
            _capture = capture;
            return new DisposeAction(() =>
                {
                    _capture = null;
                    if (capture.HasSubEdits)
                    {
                        AddEdit(capture);
                    }
                });
        }

        internal virtual void AddEdit(IUndoEditCommand editCommand)
        {
            if (_capture != null)
            {
                _capture.AddEdit(editCommand);
            }
            else
            {
                AddEditToCurrent(editCommand);
            }
        }

        internal abstract void AddEditToCurrent(IUndoEditCommand editCommand);

        protected abstract UndoMultipleTrackingCommandBase CreateMultipleTrackingCommand(string actionName, Action doBeforeUndoRedo, Action doAfterUndoRedo);
    }

    /// <summary>
    /// An edit made of several edits.
    /// </summary>
    public abstract class UndoMultipleTrackingCommandBase : UndoMultipleTrackingBase, IUndoEditCommand
    {
        public abstract string Cause { get; }

        public abstract UndoEditType Type { get; }

        public abstract string ElementName { get; }

        public abstract IDomainContext Context { get; set; }

        internal abstract bool HasSubEdits { get; }

        public abstract void CallUndo();

        public abstract void CallRedo();
    }
}
