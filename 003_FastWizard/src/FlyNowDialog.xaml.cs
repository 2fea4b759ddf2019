/*
 * Dialog whose fly-now button closes it with DialogResult true and whose close handler closes it
 * with false, so the caller of ShowDialog learns which was chosen.
 */
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using FastBasic;
namespace FastWizard
{
    public partial class FlyNowDialog : BasicWindow
    {
        public FlyNowDialog()
        {
            this.InitializeComponent();
        }
        private void OnClose(object sender, RoutedEventArgs e)
        {
            DialogResult = false; // dire que l'on veut pas de actualisation
            Close();
            // Stops the routed Click from bubbling further.
            e.Handled = true;
        }

        private void OnClickBtnFlyNow(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

     
    }
}
