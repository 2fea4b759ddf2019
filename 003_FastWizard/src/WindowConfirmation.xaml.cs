using System.Windows;
using FastBasic;

namespace FastWizard
{
    /// <summary>
    /// This window should be used to confirm an operation.
    /// </summary>
    public partial class WindowConfirmation : BasicWindow
    {
        #region ctor
        /// <summary>
        /// Constructs a new confirmation window.
        /// </summary>
        public WindowConfirmation()
        {
            InitializeComponent();
        }
        #endregion ctor

        #region private methods
        private void OnClickYes(object sender, System.Windows.RoutedEventArgs e)
        {
            // DialogResult true makes ShowDialog return true. No closes without setting it, so
            // ShowDialog returns false.
            DialogResult = true;
            e.Handled = true;
            this.Close();
        }

        private void OnClickNo(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion private methods
    }
}
