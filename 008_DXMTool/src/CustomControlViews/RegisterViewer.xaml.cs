/*
 * Code-behind that only forwards the control's loaded, checkbox and binding-transfer events to
 * commands reached through RegisterViewerVM, passing null as the parameter. The null-conditional
 * call skips any command that is not yet assigned, so an early event does nothing instead of
 * throwing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DXMTool.CustomControlViewModels;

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
            // Loads the control's markup; it has to run before any of the events below can be
            // raised.
            InitializeComponent();
        }

        // The control's events reach the view model's commands.
        private void RegViewPrivate_Loaded(object sender, RoutedEventArgs e)
        {
            RegisterViewerVM.RegViewPrivateLoadedCommand?.Execute(null);
        }

        /// <summary>
        /// Checked and unchecked go to two separate commands, so each state change runs just one of
        /// the pair.
        /// </summary>
        private void ShowLocalRegNames_Checked(object sender, RoutedEventArgs e)
        {
            RegisterViewerVM.ShowLocalRegNamesCommand?.Execute(null);
        }

        private void ShowLocalRegNames_Unchecked(object sender, RoutedEventArgs e)
        {
            RegisterViewerVM.HideLocalRegNamesCommand?.Execute(null);
        }

        private void ApplyScaling_Checked(object sender, RoutedEventArgs e)
        {
            RegisterViewerVM.ApplyScalingCheckedCommand?.Execute(null);
        }

        private void ApplyScaling_Unchecked(object sender, RoutedEventArgs e)
        {
            RegisterViewerVM.ApplyScalingUncheckedCommand?.Execute(null);
        }

        /// <summary>
        /// Runs on each binding transfer of the count field; the event arguments are not passed on.
        /// </summary>
        private void ReadNumRegs_Updated(object sender, DataTransferEventArgs e)
        {
            RegisterViewerVM.UpdateReadRegisterCountCommand?.Execute(null);
        }

        private void WriteNumRegs_Updated(object sender, DataTransferEventArgs e)
        {
            RegisterViewerVM.UpdateWriteRegisterCountCommand?.Execute(null);
        }
    }
}
