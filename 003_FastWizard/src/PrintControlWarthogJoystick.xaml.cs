/*
 * Print control whose constructor only loads its XAML-defined layout.
 */
namespace FastWizard
{
    public partial class PrintControlWarthogJoystick : PrintControlBase
    {
        public PrintControlWarthogJoystick()
        {
            InitializeComponent();
        }
    }
}
