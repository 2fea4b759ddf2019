using System;
using System.Collections.Generic;
using System.Windows;

namespace FastWizard
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The command line, read by TargetLauncher.
        /// </summary>
        public static List<string> ArgFiles = new List<string>();

        private void OnStartup(object sender, StartupEventArgs e)
        {
            ArgFiles = new List<string>(e.Args);
            // The hidden launcher handles the command line and opens MainWindow.
            new TargetLauncher();
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            // Keeps recent files, game associations and remembered folders.
            Parameters.SaveSettings();
        }
    }
}
