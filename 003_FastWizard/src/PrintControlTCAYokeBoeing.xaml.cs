/*
 * Another PrintControlBase page; its constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

using FastBasic;

namespace FastWizard
{
    public partial class PrintControlTCAYokeBoeing : PrintControlBase
    {
        public PrintControlTCAYokeBoeing()
        {
            this.InitializeComponent();
        }
    }
}
