using System.Windows;

namespace DXMTool.CustomControlViews
{
    /// <summary>
    /// Interaction logic for AppUpdateWindow.xaml
    /// </summary>
    public partial class AppUpdateWindow : Window
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public AppUpdateWindow()
        {
            InitializeComponent();
        }
    }
}
