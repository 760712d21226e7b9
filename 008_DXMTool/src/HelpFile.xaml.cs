using System.Windows;
using System.Windows.Controls;

namespace DXMTool
{
    /// <summary>
    /// Interaction logic for HelpFile.xaml
    /// </summary>
    public partial class HelpFile : Window
    {
        /// <summary>
        /// Window only loads its XAML and has no logic of its own.
        /// </summary>
        public HelpFile()
        {
            InitializeComponent();
        }
    }
}
