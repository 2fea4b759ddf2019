/*
 * Defines a print control subclass whose only behavior is loading its XAML markup when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace FastWizard
{
    /// <summary>
    /// Interaction logic for PrintControlTFRPHARudder.xaml
    /// </summary>
    public partial class PrintControlTFRPHARudder : PrintControlBase
    {

        public PrintControlTFRPHARudder()
        {
            // Builds the XAML-declared elements; no other setup happens here.
            InitializeComponent();
        }

    }
}
