using DevExpress.Xpf.Core;
using DXMComms;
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
    }
}
