/*
 * Print page built on PrintControlBase whose content comes entirely from its XAML.
 */
using System.Windows.Controls;

using FastBasic;

namespace FastWizard
{
    public partial class PrintControlQBoeing : PrintControlBase
    {
        public PrintControlQBoeing()
        {
            this.InitializeComponent();
        }
    }
}
