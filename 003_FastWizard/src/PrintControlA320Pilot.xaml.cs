/*
 * A PrintControlBase subclass whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;
using System.Windows;

using FastControl;

namespace FastWizard
{
	public partial class PrintControlA320Pilot : PrintControlBase
	{
		public PrintControlA320Pilot()
		{
			this.InitializeComponent();
		}
 	}
}
