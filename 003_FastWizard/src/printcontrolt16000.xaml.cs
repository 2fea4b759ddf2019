/*
 * Print control built on PrintControlBase; its constructor just loads the layout declared in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace FastWizard
{
     public partial class PrintControlT16000 : PrintControlBase
     {
         public PrintControlT16000()
         {
            InitializeComponent();
        }
     } //PrintControlT16000
 } //FastWizard 
