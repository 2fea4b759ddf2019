/*
 * Code-behind for a print control derived from PrintControlBase; its constructor only loads the
 * XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace FastWizard
{
    /// <summary>
    /// Interaction logic for PrintControlA320Copilot.xaml
    /// </summary>
    public partial class PrintControlA320Copilot : PrintControlBase
    {
        public PrintControlA320Copilot()
        {
            InitializeComponent();
        }
    }
}
