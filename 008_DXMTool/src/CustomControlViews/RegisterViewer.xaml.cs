using System.Windows;
using System.Windows.Controls;

using DXMXML;

namespace DXMTool.CustomControlViews
{
    /// <summary>
    /// Interaction logic for RegisterViewer.xaml
    /// </summary>
    public partial class RegisterViewer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public RegisterViewer()
        {
            // Creates the checkboxes, register-count spinners and read/write grids declared in
            // RegisterViewer.xaml. None of the named fields exist before this call.
            InitializeComponent();
        }
    }
}
