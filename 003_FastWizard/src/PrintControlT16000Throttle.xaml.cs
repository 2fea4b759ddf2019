/*
 * Pairs a XAML-defined layout with PrintControlBase; the class declares nothing but its
 * constructor, so all behavior comes from the base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.XPath;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Xps.Packaging;
using System.Windows.Documents.Serialization;
using System.Printing;
using Microsoft.Win32;
using FastWizard;

namespace FastWizard
{
    /// <summary>
    /// Interaction logic for PrintControlT16000Throttle.xaml
    /// </summary>
    public partial class PrintControlT16000Throttle 
      : PrintControlBase
    {
        public PrintControlT16000Throttle()
        {
            // Runs in the constructor so the markup's elements exist before anything uses the
            // control.
            InitializeComponent();
        }
    }
}
