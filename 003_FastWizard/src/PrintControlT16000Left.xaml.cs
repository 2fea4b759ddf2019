/*
 * WPF control deriving from PrintControlBase whose layout comes from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FastWizard 
{
    public partial class PrintControlT16000Left : PrintControlBase
    {
        #region Constructors

        public PrintControlT16000Left()
        {
            // Builds the XAML-defined layout.
            this.InitializeComponent();
        }

        #endregion
    }
}
