using System;
using System.Collections.Generic;
using System.Windows;

namespace ScriptEditor
{
    /// <summary>
    /// Interaction logic for App.xaml. The start opens ScriptEdit (StartupUri); the Startup event
    /// runs first, so ArgFiles is filled before the window is created.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Files named on the command line, opened by ScriptEdit.OpenArgFile.
        /// </summary>
        public static List<string> ArgFiles = new List<string>();

        /// <summary>
        /// The one shutting-down flag, which ScriptEdit sets as Parameters.IsShuttingDown.
        /// </summary>
        public static bool IsShuttingDown
        {
            get
            {
                return Parameters.IsShuttingDown;
            }
        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            ArgFiles.AddRange(e.Args);
        }
    }
}
