using DevExpress.Xpf.Core;
using DXMTool;
using DXMTool.ViewModels;
using DXMXML;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;

#pragma warning disable CS4014
#pragma warning disable IDE0051

namespace DXMTool
{
public partial class MainWindow : Window
    {
        public MainWindow()
        {
            //Required for NumericUpDown controls for System.Double or Decimal:
            //Setting this ensures that numeric values used is the US english format using '.' as number decimal separator
            Xceed.Wpf.Toolkit.Licenser.LicenseKey = "XCEED-LICENSE-KEY-PLACEHOLDER";
            // Language is inherited by child elements, so every binding in the window converts
            // values with en-US rules whatever the OS culture.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.GetCultureInfo("en-us").IetfLanguageTag);

            InitializeComponent();
        }

        // Set while the edit-register command runs, so the spinner value it writes back doesn't start it again.
        private bool _editRegisterUpdating;

        /// <summary>
        /// The window's Loaded and Closing events reach the view model's commands.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as MainWindowVM)?.Window_LoadedCommand?.Execute(null);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (DataContext as MainWindowVM)?.Window_ClosingCommand?.Execute(null);
        }

        /// <summary>
        /// A model the user picks in the model selector reaches the current device view model. A selection the view
        /// models make themselves (PrelimDeviceModel set in code) is not handed back to them.
        /// </summary>
        private void DeviceModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox selector = sender as ComboBox;
            if (e.AddedItems.Count > 0 && (selector.IsDropDownOpen || selector.IsKeyboardFocusWithin))
                BaseVM.CurrentDeviceVM?.DeviceModelChangedCmd?.Execute(null);
        }

        /// <summary>
        /// A new register ID in the edit-register spinner selects that register.
        /// </summary>
        private void EditRegister_Updated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            if (_editRegisterUpdating)
                return;
            _editRegisterUpdating = true;
            try
            {
                (DataContext as MainWindowVM)?.EditRegisterSelectionChangedCommand?.Execute(null);
            }
            finally
            {
                _editRegisterUpdating = false;
            }
        }

        /// <summary>
        /// A new bound in the modify-multiple spinners selects that range.
        /// </summary>
        private void ModifyMultipleRange_Updated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            (DataContext as MainWindowVM)?.ModifyMultipleRangeChangedCommand?.Execute(null);
        }
    }
}
