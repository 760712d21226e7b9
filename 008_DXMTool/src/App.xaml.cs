/*
 * Starts Sentry reporting when the application object is built, then sends each unhandled
 * UI-dispatcher exception to a warning box and to Sentry as a message.
 */
using System.Windows;
using System.Windows.Threading;
using Sentry;

namespace DXMTool
{
    public partial class App
    {
        public App()
        {
            SentrySdk.Init("https://examplePublicKey@o0.ingest.sentry.io/0");

            Dispatcher.UnhandledException += OnDispatcherUnhandledException;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("Information: " + e.Exception.Message, "Exception", MessageBoxButton.OK,
                MessageBoxImage.Warning);
            // Marking it handled keeps WPF from ending the application.
            e.Handled = true;
            SentrySdk.CaptureMessage(e.Exception.Message);
        }
    }
}
