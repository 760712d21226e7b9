// Stand-in for DevExpress.Xpf.Core.DXMessageBox (outside library, not served): shows the message in WPF's own
// message box.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }
    }
}
