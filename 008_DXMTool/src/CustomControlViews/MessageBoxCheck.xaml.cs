using System;
using System.Windows;
using DXMTool.CustomControlViewModels;

namespace DXMTool.CustomControlViews
{
    /// <summary>
    /// Interaction logic for MessageBoxCheck.xaml
    /// </summary>
    public partial class MessageBoxCheck : Window
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MessageBoxCheck()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the window's Loaded and Closed events to the view model.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as MessageBoxCheckVM)?.WindowOpenedCommand.Execute(null);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            (DataContext as MessageBoxCheckVM)?.WindowClosedCommand.Execute(null);
        }
    }
}
