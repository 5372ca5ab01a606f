// Stand-in for Prism's commands (Prism is not served here).
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        /// <summary>
        /// A null execute is accepted here and fails only when the command runs; Prism throws
        /// ArgumentNullException in the constructor.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Unlike Prism's DelegateCommand&lt;T&gt;, this has no RaiseCanExecuteChanged, so its
    /// CanExecuteChanged is never raised.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));

        public void Execute(object parameter) => _execute(Cast(parameter));

        static T Cast(object parameter) => parameter == null ? default : (T)parameter;
    }

    /// <summary>Runs every registered command that can execute.</summary>
    public class CompositeCommand : ICommand
    {
        readonly List<ICommand> _commands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Unlike Prism, a duplicate registration is accepted, and the registered command's own
        /// CanExecuteChanged is not relayed.
        /// </summary>
        public void RegisterCommand(ICommand command)
        {
            lock (_commands) _commands.Add(command);
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            lock (_commands)
            {
                foreach (var c in _commands)
                    if (!c.CanExecute(parameter)) return false;
                return _commands.Count > 0;
            }
        }

        public void Execute(object parameter)
        {
            ICommand[] commands;
            lock (_commands) commands = _commands.ToArray();
            foreach (var c in commands)
                if (c.CanExecute(parameter)) c.Execute(parameter);
        }
    }
}
