/*
 * An ICommand built from delegates: Execute calls the action, and CanExecute asks the optional
 * predicate.
 */
using System;
using System.Windows.Input;
using ScrumTable.Common;

namespace ScrumTable.UI.ViewModel
{
    /// <summary>
    /// A command that runs the given action, where the given predicate allows it.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            PreCondition.AssertNotNull(execute, "execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute itself
        /// after input and focus changes instead of the command raising the event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
