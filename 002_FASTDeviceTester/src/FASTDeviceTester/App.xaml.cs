/*
 * Shows any exception that reaches the WPF dispatcher unhandled in an error box with its full
 * text, then shuts the application down.
 */
using System;
using System.Windows;

namespace FASTDeviceTester
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Process unhandled exception

            // Prevent default unhandled exception processing
            e.Handled = true;
            // Handled is set first, so WPF does not run its default crash handling while the
            // message box is open.
            string errorMessage = "An unhandled exception has occurred.\n";

            errorMessage += "\nException:\n" + e.Exception.ToString();
            errorMessage += "\n\nThe application will now exit";
            MessageBox.Show(errorMessage, "ERROR!", MessageBoxButton.OK, MessageBoxImage.Error);
            // Passes 1 as the process exit code instead of the normal 0.
            App.Current.Shutdown(1);


        }
        
    }
}
