using System;
using System.Windows.Input;

namespace DXMTool
{
    #region Lambda Actions
    /// <summary>
    /// Wraps a delegate as a WPF command. Either the parameterless action or the parameter-taking
    /// action is set, never both.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action execute = null;
        private readonly Action<object> executeParam = null;
        private Func<object, bool> canExecuteParam = null;

        /// <summary>
        /// Event driven <see cref="ActionCommand"/> to perform a given <see cref="Action"/>.
        /// </summary>
        /// <param name="executeAction">The <see cref="Action"/> to request for execution.</param>
        public ActionCommand(Action executeAction)
        {
            execute = executeAction;
            executeParam = null;
        }

        /// <summary>
        /// Event driven with parameter <see cref="ActionCommand"/> to perform a given <see cref="Action"/>.
        /// </summary>
        /// <param name="executeAction">The <see cref="Action"/> to request for execution.</param>
        public ActionCommand(Action<object> executeAction)
        {
            executeParam = executeAction;
            execute = null;
        }

        /// <summary>
        /// Event driven with parameter <see cref="ActionCommand"/> to perform a given <see cref="Action"/>.
        /// </summary>
        /// <param name="executeAction">The <see cref="Action"/> to request for execution.</param>
        public ActionCommand(Action<object> executeAction, Func<object, bool> canExecuteAction)
        {
            executeParam = executeAction;
            canExecuteParam = canExecuteAction;
            execute = null;
        }

        /// <summary>
        /// Forwarded to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own
        /// input events rather than on demand.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual bool CanExecute(object parameter)
        {
            // With no predicate, the command is always executable.
            return canExecuteParam == null || canExecuteParam(parameter);
        }

        public void Execute(object parameter)
        {
            // The parameterless action takes precedence and ignores the parameter.
            if (execute != null)
                execute();
            else
                executeParam(parameter);
        }
    }
    #endregion
}
