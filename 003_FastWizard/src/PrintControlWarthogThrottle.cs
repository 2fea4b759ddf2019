/*
 * Declares a PrintControlBase control whose visible content comes entirely from its paired XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace FastWizard
{
    /// <summary>
    /// Interaction logic for PrintControlWarthogThrottle.xaml
    /// </summary>
    public partial class PrintControlWarthogThrottle : PrintControlBase
    {
        public PrintControlWarthogThrottle()
        {
            // Builds the controls declared in that XAML; the control stays empty without this
            // call.
            InitializeComponent();
        }
    }
}
