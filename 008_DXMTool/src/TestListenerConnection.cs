using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Controls;

namespace DXMTool
{
    /// <summary>
    /// Async command. Calling Execute again while the delegate is still awaited runs
    /// CancellationAction instead of starting a second run.
    /// </summary>
    public class TestListenerConnection : System.Windows.Input.ICommand
    {
        protected Func<Task> _Delegate { get; set; }
        /// <summary>
        /// Used instead of _Delegate when set; it receives the command parameter.
        /// </summary>
        protected Func<object, Task> _ParamDelegate { get; set; }
        /// <summary>
        /// Set by the constructor that takes it, or by derived classes. When it is null, a repeated Execute does nothing.
        /// </summary>
        public Action CancellationAction { get; protected set; }
        public Func<bool> CustomExecuteDelegate { get; set; }

        protected bool Executing { get; set; }

        public TestListenerConnection(Func<Task> executDelegate)
        {
            this._Delegate = executDelegate;
            this.CustomExecuteDelegate = null;
        }

        /// <summary>
        /// A command whose delegate receives the command parameter, and whose repeated Execute while the
        /// delegate is still awaited runs cancellationAction.
        /// </summary>
        public TestListenerConnection(Func<object, Task> executDelegate, Action cancellationAction)
        {
            this._ParamDelegate = executDelegate;
            this.CancellationAction = cancellationAction;
            this.CustomExecuteDelegate = null;
        }
        public bool CanExecute(object parameter)
        {
            // Without a custom predicate the command is always enabled.
            if( null == this.CustomExecuteDelegate )
                return true;
            return this.CustomExecuteDelegate();
        }
        public event EventHandler CanExecuteChanged
        {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public async void Execute(object parameter)
        {
            if (!Executing)
            {
                Executing = true;
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();

                Button tcast = null;
                string prevContent = String.Empty;
                // When the parameter is a Button, its label shows progress and is restored after
                // the delegate completes.
                if (null != parameter && parameter is Button)
                {
                    tcast = parameter as Button;
                    prevContent = tcast.Content.ToString();
                    tcast.Content = "Acquiring resources";
                }

                // A failed run leaves the command ready for the next call.
                try
                {
                    if (null != this._ParamDelegate)
                        await this._ParamDelegate(parameter);
                    else
                        await this._Delegate();
                }
                finally
                {
                    if( null != tcast )
                        tcast.Content = prevContent;

                    Executing = false;
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }
            }
            else
            {
                // Reached only while a previous call is still awaiting the delegate.
                this.CancellationAction?.Invoke();
            }
        }
    }
}
