using System;
using System.Windows;
using DXMTool.CustomControlViewModels;

namespace DXMTool.CustomControlViews
{
    /// <summary>
    /// Interaction logic for ListenerWindow.xaml
    /// </summary>
    public partial class ListenerWindow : Window
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ListenerWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts the view model's auto scroll over the traffic list.
        /// </summary>
        private void AutoScroll_Checked(object sender, RoutedEventArgs e)
        {
            (DataContext as ListenerWindowVM)?.AutoScrollCheckedCommand.Execute(lbTrafficLog);
        }

        private void AutoScroll_Unchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as ListenerWindowVM)?.AutoScrollUncheckedCommand.Execute(null);
        }

        /// <summary>
        /// Hands the window's Closed event to the view model, which unsubscribes from the traffic source.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            (DataContext as ListenerWindowVM)?.WindowClosedCommand.Execute(null);
        }
    }
}
