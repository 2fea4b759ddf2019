using System.Windows;
using System.Windows.Controls;

namespace FastWizard
{ /// <summary>
  /// Interaction logic for PrintControlTFRPRudder.xaml
  /// </summary>

    public partial class PrintControlTFRPRudder : PrintControlBase
    {
        public PrintControlTFRPRudder()
        {
            // Loads the XAML; the named grids and axis borders stay null until this runs.
            InitializeComponent();
        }

    } // End of Class
}
