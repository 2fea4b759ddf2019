/*
 * Runs a caller-supplied delegate on a BackgroundWorker while a modal, animated wait window is
 * shown, then returns the dialog so the caller can read the delegate's result or whether Cancel
 * was pressed. ShowDialog starts the worker and blocks. When the worker completes, the completion
 * handler closes the window, and any exception from the delegate is rethrown from ShowDialog. The
 * static ShowWaitDialog overloads build the dialog, set its owner and message text, and run it. An
 * optional cancel callback backs the Cancel button, which closes the window only when that
 * callback returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using Microsoft.Win32.SafeHandles;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Animation;

namespace FastBasic
{
  /// <summary>
  /// Interaction logic for WaitDialog.xaml
  /// </summary>
  public partial class WaitDialog : BasicWindow
  {
    // task to run while waiting
    public delegate object WaitCallbackDelegate(object[] param);
    private WaitCallbackDelegate waitDelegate;
    private object[] waitDelegateParam;

    public delegate bool CancelCallbackDelegate();
    /// <summary>
    /// Null means the Cancel button stays hidden.
    /// </summary>
    private CancelCallbackDelegate cancelDelegate = null;
    private bool cancelled = false;
    public bool HasBeenCancelled { get { return cancelled; } }

    private object delegateResult;
    public object WorkerReturn { get { return delegateResult; }}

    /// <summary>
    /// Stored on the UI thread by the completion handler and rethrown by ShowDialog after the
    /// window closes.
    /// </summary>
    private Exception workerError;

    private BackgroundWorker bw = new BackgroundWorker();

    public WaitDialog()
    {
      InitializeComponent();
    }

    public WaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam)
    {
      InitializeComponent();
      InitAnimation();
      waitDelegate = waitCb;
      waitDelegateParam = waitCbParam;
      CancelButton.Visibility = Visibility.Hidden;
    }

    public WaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, CancelCallbackDelegate cancelCb)
    {
      InitializeComponent();
      InitAnimation();
      waitDelegate = waitCb;
      waitDelegateParam = waitCbParam;
      cancelDelegate = cancelCb;
      CancelButton.Visibility = cancelCb == null ? Visibility.Hidden : Visibility.Visible;
    }

    /// <summary>
    /// Reads the resource named by Animation.Source into a System.Drawing bitmap. The URI must
    /// resolve through Application.GetResourceStream. Nothing is loaded when no source is set.
    /// </summary>
    private void InitAnimation()
    {
      // AnimatedBitmap from path of ImageAnimated curently initialized
      if (Animation.Source != null)
      {
        Uri iconUri = new Uri(Animation.Source.ToString());
        Bitmap iconBitmap = new System.Drawing.Bitmap(Application.GetResourceStream(iconUri).Stream);
        Animation.AnimatedBitmap = iconBitmap;
      }
    }

    /// <summary>
    /// Hides Window.ShowDialog. ShowWaitDialog calls it through a WaitDialog reference, so this
    /// version is the one that runs there.
    /// </summary>
    public virtual Nullable<bool> ShowDialog()
    {
      bw.WorkerReportsProgress = true;
      bw.WorkerSupportsCancellation = true;
      bw.DoWork += new DoWorkEventHandler(bw_DoWork);
      bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

      // The worker starts before base.ShowDialog blocks, so the work runs while the modal loop
      // keeps the window and its animation responsive.
      if (bw.IsBusy != true)
      {
        bw.RunWorkerAsync();

        Animation.StartAnimate();

        base.ShowDialog();

        Animation.StopAnimate();
      }

      if (workerError != null)
        throw workerError;
      // Always true when it returns; callers read HasBeenCancelled and WorkerReturn instead.
      return true;
    }

    /// <summary>
    /// Raised on the UI thread that called RunWorkerAsync, which is why Close can be called
    /// directly. On error the dialog closes and ShowDialog rethrows the error.
    /// </summary>
    private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // A cancelled worker leaves the window open.
      if (e.Cancelled)
      {
        return;
      }

      else if (e.Error != null)
      {
        // The error is stored before Close, so it is already set when base.ShowDialog returns.
        workerError = e.Error;
        Close();
      }
      else
      {
        Close();
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread, so the delegate must not touch WPF elements. An exception it
    /// throws reaches the completion handler as e.Error.
    /// </summary>
    private void bw_DoWork(object sender, DoWorkEventArgs e)
    {
      // perform the work
      delegateResult = waitDelegate(waitDelegateParam);
    }

    // method for showing the dialog
    public static WaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, Window owner)
    {
      return ShowWaitDialog(waitCb, waitCbParam, null, owner, null);
    }

    public static WaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, Window owner, string waitText)
    {
      return ShowWaitDialog(waitCb, waitCbParam, null, owner, waitText);
    }

    public static WaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, CancelCallbackDelegate cancelCb, Window owner)
    {
      // just call the main one
      return ShowWaitDialog(waitCb, waitCbParam, cancelCb, owner, null);
    }

    public static WaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, CancelCallbackDelegate cancelCb, Window owner, string waitText)
    {
      // open the dialog
      WaitDialog dlg = new WaitDialog(waitCb, waitCbParam, cancelCb);
      dlg.Owner = owner;

      // Custom text replaces the default please-wait text. With null, only the default text stays
      // visible.
      if (waitText != null)
      {
        dlg.TextMessage.Text = waitText;
        dlg.TextMessage.Visibility = Visibility.Visible;
        dlg.TextPleaseWait.Visibility = Visibility.Collapsed;
      }
      else
      {
        dlg.TextMessage.Visibility = Visibility.Collapsed;
      }

      dlg.ShowDialog();

      // The dialog has closed by now, so the caller can read HasBeenCancelled and WorkerReturn
      // from it.
      return dlg;
    }

    private void OnCancelClicked(object sender, RoutedEventArgs e)
    {
      // Recorded even when there is no callback, so HasBeenCancelled reflects the click while the
      // window stays open.
      cancelled = true;

      if (cancelDelegate == null)
      { return; }

      // The callback runs on the UI thread. Closing here ends ShowDialog while the worker may
      // still be running, so WorkerReturn may not hold a result yet.
      bool result = cancelDelegate();
      if (result == true)
      {
        Close();
      }
    }
  }
}
