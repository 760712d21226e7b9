/*
 * A view model for a message box window with Yes/No buttons and a "do not show" checkbox. The
 * button command turns the parameter "Yes" into a true LastResult and any other string into false,
 * then clears MessageBoxCheckActive and closes the window. Opening the window sets the flag and
 * resets LastResult to false, so closing it without a button leaves the answer false. The flag is
 * static and shared by every instance.
 */
using System.Windows;
using System.Windows.Input;

namespace DXMTool.CustomControlViewModels
{
    class MessageBoxCheckVM : System.ComponentModel.INotifyPropertyChanged
    {
        private Window WindowView { get; set; }
        public MessageBoxCheckVM(Window windowView, string windowTitle, string message)
        {
            WindowView = windowView;
            WindowTitle = windowTitle;
            Message = message;
            ButtonClickedCommand = new ActionCommand(ButtonClicked);
            WindowOpenedCommand = new ActionCommand(WindowOpened);
            WindowClosedCommand = new ActionCommand(WindowClosed);
        }

        private string _windowTitle;
        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                _windowTitle = value;
                NotifyPropertyChanged("WindowTitle");
            }
        }
        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }
        private bool _doNotShowChecked;
        public bool DoNotShowChecked
        {
            get { return _doNotShowChecked; }
            set
            {
                _doNotShowChecked = value;
                NotifyPropertyChanged("DoNotShowChecked");
            }
        }

        public bool LastResult { get; set; }



        public ICommand ButtonClickedCommand { get; private set; }
        /// <summary>
        /// A parameter that is not a string is ignored: the window stays open and LastResult keeps
        /// its value.
        /// </summary>
        private void ButtonClicked(object buttonText)
        {
            if (buttonText is string)
            {
                switch (buttonText as string)
                {
                    case "Yes":
                        this.LastResult = true;
                        break;
                    case "No":
                    default:
                        this.LastResult = false;
                        break;
                }
                MessageBoxCheckActive = false;
                if (this.WindowView != null)
                {
                    this.WindowView.Close();
                }
            }
        }

        /// <summary>
        /// Set when any instance's window opens and cleared when a button is clicked or a window
        /// closes.
        /// </summary>
        public static bool MessageBoxCheckActive;

        public ICommand WindowOpenedCommand { get; private set; }
        private void WindowOpened()
        {
            MessageBoxCheckActive = true;
            this.LastResult = false;
        }
        public ICommand WindowClosedCommand { get; private set; }
        private void WindowClosed()
        {
            MessageBoxCheckActive = false;
        }
        #region PropChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
