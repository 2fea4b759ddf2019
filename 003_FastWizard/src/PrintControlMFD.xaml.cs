/*
 * WPF code-behind whose layout lives in its paired XAML markup; all other behavior comes from
 * PrintControlBase.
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
    /// Interaction logic for PrintControlMFD.xaml
    /// </summary>
    public partial class PrintControlMFD 
      : PrintControlBase
    {
        public PrintControlMFD()
        {
            // Loads the elements declared in the XAML; without this call, none of the markup's
            // elements exist.
            InitializeComponent();
        }
    }
}
