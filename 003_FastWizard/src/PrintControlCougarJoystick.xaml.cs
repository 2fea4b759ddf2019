/*
 * A PrintControlBase subclass whose constructor only loads its XAML content.
 */
using System.Windows.Controls;
using System.Windows;

namespace FastWizard
{
	public partial class PrintControlCougarJoystick : PrintControlBase
	{
		public PrintControlCougarJoystick()
		{
			this.InitializeComponent();
		}
	}
}
