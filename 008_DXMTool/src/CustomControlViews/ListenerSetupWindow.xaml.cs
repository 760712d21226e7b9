using System;
using System.Windows;
using DXMTool.CustomControlViewModels;

namespace DXMTool.CustomControlViews
{
    /// <summary>
    /// Interaction logic for ListenerSetupWindow.xaml
    /// </summary>
    public partial class ListenerSetupWindow : Window
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ListenerSetupWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the window's Closed event to the view model, which cancels a connection still in progress.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            (DataContext as ListenerSetupWindowVM)?.WindowClosedCommand.Execute(null);
        }
    }
}
