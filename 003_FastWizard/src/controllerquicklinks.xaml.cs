using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FastWizard
{
   public partial class ControllerQuickLinks : ControllerQuickLinksEvents 
   {
      public ControllerQuickLinks ()
      {
         // This also hooks each button's Click to its handler below; without it the buttons raise
         // nothing.
         InitializeComponent(); 
      }// ControllerQuickLinks 

      /// <summary>
      /// The Test Controller Button raises the test controller event
      /// </summary>
      private void OnClickTestController(object sender, RoutedEventArgs e)
      {
         // No source is given, so listeners see this control, not the button, as the event source.
         RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickTestControllerEvent);
         // Listeners run before this returns; the button's Click is left unhandled, so ancestors
         // receive it afterwards as well.
         RaiseEvent(newEventArgs);
      } //OnClickTestController

      /// <summary>
      /// The Calibrate Button raises the calibrate controller event
      /// </summary>
      private void OnClickCalibrateController(object sender, RoutedEventArgs e)
      {
         // Every handler follows one pattern: one button maps to one routed event, and no other
         // state is touched.
         RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickCalibrateControllerEvent);
         RaiseEvent(newEventArgs);
      } //OnClickCalibrateController

      /// <summary>
      /// The Configure Axes Button raises the configure axes event
      /// </summary>
      private void OnClickConfigureAxes(object sender, RoutedEventArgs e)
      {
         RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickConfigureAxesEvent);
         RaiseEvent(newEventArgs);
      } //OnClickConfigureAxes

      /// <summary>
      /// The Create Basic Configuration Button raises the basic configuration event
      /// </summary>
      private void OnClickBasicConfiguration(object sender, RoutedEventArgs e)
      {
         RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickBasicConfigurationEvent);
         RaiseEvent(newEventArgs);
      } //OnClickBasicConfiguration

      /// <summary>
      /// The Create Advanced Configuration Button raises the advanced configuration event
      /// </summary>
      private void OnClickAdvancedConfiguration(object sender, RoutedEventArgs e)
      {
         RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickAdvancedConfigurationEvent);
         RaiseEvent(newEventArgs);
      } //OnClickAdvancedConfiguration

      /// <summary>
      /// The Download Configuration Button raises the download configuration event
      /// </summary>
      private void OnClickDownloadConfiguration(object sender, RoutedEventArgs e)
      {
         RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickDownloadConfigurationEvent);
         RaiseEvent(newEventArgs);
      } //OnClickDownloadConfiguration

      /// <summary>
      /// The Print Map Button raises the print map event
      /// </summary>
      private void OnClickPrintMap(object sender, RoutedEventArgs e)
      {
         RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickPrintMapEvent);
         RaiseEvent(newEventArgs);
      } //OnClickPrintMap

      /// <summary>
      /// The Controller Specifications Button raises the show specifications event
      /// </summary>
      private void OnClickShowSpecifications(object sender, RoutedEventArgs e)
      {
         // The XAML Click attribute names this handler, so renaming it means editing the XAML too.
         RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickShowControllerSpecificationsEvent); 
         RaiseEvent(newEventArgs);
      } //OnClickShowSpecifications
   } // ControllerQuickLinks 
} // FastWizard 
