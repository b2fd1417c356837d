/*
 * Wraps an execute delegate and an optional can-execute predicate as a WPF ICommand, so a view
 * model can expose an action that buttons or menu items bind to.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace MVVM.Commands
{
    /// <summary>
    /// Base command used on ViewModel
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Predicate<Object> m_canExecute;
        private readonly Action<Object> m_execute;

        /// <summary>
        /// RelayCommand constructor
        /// </summary>
        /// <param name="execute">Execute delegate {required}</param>
        /// <param name="canExecute">State detection delegate {default: true}</param>
        public RelayCommand(Action<Object> execute, Predicate<Object> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.m_execute = execute;
            // A null canExecute is kept as is and means the command is always enabled.
            this.m_canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public Boolean CanExecute(Object parameter)
        {
            // The bound parameter is passed unchanged to the predicate.
            return this.m_canExecute == null || this.m_canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, so bound controls
            // re-query CanExecute whenever WPF suggests it, with no manual raise needed.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(Object parameter)
        {
            // Does not consult CanExecute itself; it runs the delegate whenever called.
            this.m_execute(parameter);
        }
    }
}
