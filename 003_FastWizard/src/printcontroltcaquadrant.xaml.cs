/*
 * Declares a print control for the TCA quadrant that derives from PrintControlBase and only loads
 * its XAML-defined layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Runtime.InteropServices;         // DllImport
using System.Text;                            // StringBuilder
using System.Windows.Automation;


namespace FastWizard
{
    public partial class PrintControlTCAQuadrant : PrintControlBase
    {
        public PrintControlTCAQuadrant()
            : base()
        {
            InitializeComponent();
        }
    }
}
