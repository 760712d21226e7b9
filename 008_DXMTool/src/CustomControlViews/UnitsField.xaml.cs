using System.Windows.Controls;

namespace DXMTool.CustomControlViews
{
    /// <summary>
    /// Interaction logic for UnitsField.xaml
    /// </summary>
    public partial class UnitsField : UserControl
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public UnitsField()
        {
            // Creates the units combo box and the custom units text box declared in
            // UnitsField.xaml.
            InitializeComponent();
        }
    }
}
