/*
 * Adapts a delegate to ICommand for WPF bindings. It is always enabled unless a canExecute check
 * is given, and WPF re-queries that check whenever CommandManager raises RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace Core.Command
{
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// This nested delegate hides System.Action inside the class, so execute receives the
        /// command parameter.
        /// </summary>
        public delegate void Action(object sender);

        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute(parameter);
    }
}
