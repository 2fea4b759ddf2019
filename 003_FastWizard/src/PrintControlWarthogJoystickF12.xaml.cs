/*
 * Code-behind for a PrintControlBase print control; the constructor only loads its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace FastWizard
{
     public partial class PrintControlWarthogJoystickF12 : PrintControlBase
    {
        public PrintControlWarthogJoystickF12()
        {
            InitializeComponent();
        }
   } //PrintControlWarthogJoystickF12
} //FastWizard
