/*
 * Shows a modal message box built from a WPF window. The static Show call sets up a fresh
 * FastMessageBox with its owner, caption, text, buttons and icon, then blocks in ShowDialog. Each
 * button's click handler closes the window and records its answer in the result field, which Show
 * returns once the dialog loop ends. Icons are System.Drawing system icons converted to WPF bitmap
 * sources, and GetSystemImageBitmapSource offers the same icon mapping to other callers.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FastBasic
{
  public partial class FastMessageBox : BasicWindow
  {
    [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
    public static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Set only by the click handlers. If the window is closed any other way, such as from the
    /// title bar, Show returns the enum's default value.
    /// </summary>
    private FastMessageBoxResult result;

    public static FastMessageBoxResult Show(Window owner, string messageBoxText, string caption, FastMessageBoxButton button, FastMessageBoxImage image)
    {
      FastMessageBox fmb = new FastMessageBox();

      // check if we can use the owner
      if (owner != null && owner.IsLoaded)
      {
        fmb.Owner = owner;
        fmb.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      }
      else
      {
        fmb.ShowInTaskbar = true;
        fmb.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }

      fmb.Title = caption;
      fmb.MessageContent.Text = messageBoxText;

      // Only the buttons for the chosen set are made visible. IsDefault makes Enter click the
      // first button and IsCancel makes Escape click the cancelling one, so keyboard answers go
      // through the same click handlers. With Ok alone, no button responds to Escape.
      switch (button)
      {
        case (FastMessageBoxButton.Ok):
          fmb.Ok.Visibility = Visibility.Visible;
          fmb.Ok.IsDefault = true;
          FocusManager.SetFocusedElement(fmb, fmb.Ok);
          break;
        case (FastMessageBoxButton.OkCancel):
          fmb.Ok.Visibility = Visibility.Visible;
          fmb.Cancel.Visibility = Visibility.Visible;
          fmb.Ok.IsDefault = true;
          fmb.Cancel.IsCancel = true;
          FocusManager.SetFocusedElement(fmb, fmb.Ok);
          break;
        case (FastMessageBoxButton.YesNo):
          fmb.Yes.Visibility = Visibility.Visible;
          fmb.No.Visibility = Visibility.Visible;
          fmb.Yes.IsDefault = true;
          fmb.No.IsCancel = true;
          FocusManager.SetFocusedElement(fmb, fmb.Yes);
          break;
        case (FastMessageBoxButton.YesNoCancel):
          fmb.Yes.Visibility = Visibility.Visible;
          fmb.No.Visibility = Visibility.Visible;
          fmb.Cancel.Visibility = Visibility.Visible;
          fmb.Yes.IsDefault = true;
          fmb.Cancel.IsCancel = true;
          FocusManager.SetFocusedElement(fmb, fmb.Yes);
          break;
      }

      // None and any unlisted value leave the image source unset, so no icon is shown.
      switch (image)
      {
        case (FastMessageBoxImage.Asterisk):
          fmb.MessageImage.Source = ConvertBitmapToImageSource(System.Drawing.SystemIcons.Asterisk);
          break;
        case (FastMessageBoxImage.Error):
          fmb.MessageImage.Source = ConvertBitmapToImageSource(System.Drawing.SystemIcons.Error);
          break;
        case (FastMessageBoxImage.Exclamation):
          fmb.MessageImage.Source = ConvertBitmapToImageSource(System.Drawing.SystemIcons.Exclamation);
          break;
        case (FastMessageBoxImage.Information):
          fmb.MessageImage.Source = ConvertBitmapToImageSource(System.Drawing.SystemIcons.Information);
          break;
        case (FastMessageBoxImage.Question):
          fmb.MessageImage.Source = ConvertBitmapToImageSource(System.Drawing.SystemIcons.Question);
          break;
        case (FastMessageBoxImage.Warning):
          fmb.MessageImage.Source = ConvertBitmapToImageSource(System.Drawing.SystemIcons.Warning);
          break;
        case (FastMessageBoxImage.Hand):
          fmb.MessageImage.Source = ConvertBitmapToImageSource(System.Drawing.SystemIcons.Hand);
          break;
        case (FastMessageBoxImage.Stop):
          // Stop is shown with the Shield system icon.
          fmb.MessageImage.Source = ConvertBitmapToImageSource(System.Drawing.SystemIcons.Shield);
          break;
        case (FastMessageBoxImage.None):
        default:
          break;
      }

      // now show the modal dialog
      fmb.ShowDialog();

      // ShowDialog blocks until a handler calls Close. That handler finishes assigning result
      // before the nested message loop exits, so the value read here is the clicked button's
      // answer.
      return fmb.result;
    }

    /// <summary>
    /// Int32Rect.Empty takes the whole icon and FromEmptyOptions keeps its native size, so the
    /// bitmap matches the system icon pixel for pixel.
    /// </summary>
    private static BitmapSource ConvertBitmapToImageSource(System.Drawing.Icon icon)
    {
      // Use a windows interop class to create a bitmap source from the icon handle
      BitmapSource result = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

      return result;
    }

    /// <summary>
    /// Uses the same mapping as the icon switch in Show, for callers that need the image without a
    /// dialog. Returns null for None or any unlisted value.
    /// </summary>
    public static BitmapSource GetSystemImageBitmapSource(FastMessageBoxImage img)
    {
      switch (img)
      {
        case (FastMessageBoxImage.Asterisk):
          return ConvertBitmapToImageSource(System.Drawing.SystemIcons.Asterisk);
        case (FastMessageBoxImage.Error):
          return ConvertBitmapToImageSource(System.Drawing.SystemIcons.Error);
        case (FastMessageBoxImage.Exclamation):
          return ConvertBitmapToImageSource(System.Drawing.SystemIcons.Exclamation);
        case (FastMessageBoxImage.Information):
          return ConvertBitmapToImageSource(System.Drawing.SystemIcons.Information);
        case (FastMessageBoxImage.Question):
          return ConvertBitmapToImageSource(System.Drawing.SystemIcons.Question);
        case (FastMessageBoxImage.Warning):
          return ConvertBitmapToImageSource(System.Drawing.SystemIcons.Warning);
        case (FastMessageBoxImage.Hand):
          return ConvertBitmapToImageSource(System.Drawing.SystemIcons.Hand);
        case (FastMessageBoxImage.Stop):
          return ConvertBitmapToImageSource(System.Drawing.SystemIcons.Shield);
        case (FastMessageBoxImage.None):
        default:
          return null;
      }
    }

    public FastMessageBox()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The four handlers differ only in the answer they record. Each one closes the window first
    /// and sets result afterwards.
    /// </summary>
    private void OnClickYes(object sender, RoutedEventArgs e)
    {
      Close();
      result = FastMessageBoxResult.Yes;
    }

    private void OnClickNo(object sender, RoutedEventArgs e)
    {
      Close();
      result = FastMessageBoxResult.No;
    }

    private void OnClickOk(object sender, RoutedEventArgs e)
    {
      Close();
      result = FastMessageBoxResult.Ok;
    }

    private void OnClickCancel(object sender, RoutedEventArgs e)
    {
      Close();
      result = FastMessageBoxResult.Cancel;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// ScrollableHeight is how far the content extends past the viewport, so any value above zero
    /// means the text overflows. Only then is the text made hit-testable, so the mouse can reach it
    /// to scroll.
    /// </summary>
    private void TextLoaded(object sender, RoutedEventArgs e)
    {
      // see if the text content fits in the scroll view
      // if it does not then we enable the text box
      // (allow scrolling in the box)
      if (TextScrollViewer.ScrollableHeight > 0)
      {
        MessageContent.IsHitTestVisible = true;
      }
    }
  }
}
