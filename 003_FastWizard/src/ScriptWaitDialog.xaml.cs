/*
 * Runs a caller-supplied callback on a BackgroundWorker while a modal wait window shows an
 * animation, optional message text and an optional embedded output element. The static
 * ShowWaitDialog overloads build the dialog and set its owner, placement and text. They then call
 * ShowDialog, which starts the worker and blocks in the modal loop until the window closes. When
 * the work ends, bw_RunWorkerCompleted either records the failure and closes, or enables the
 * Cancel and tool-launch buttons, invokes the run-game callback and closes itself when there is no
 * cancel callback. OnClosing decides whether a close goes through from the cancelled and
 * workerFailed flags, the cancel callback and the Cancel button's state.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;
using FastBasic;
using FastBasic.Properties;

namespace FastWizard
{
    /// <summary>
    /// Interaction logic for the script wait dialog.
    /// </summary>
    public partial class ScriptWaitDialog : BasicWindow
    {
        /// <summary>
        /// Signature of the work run on the background thread; its return value is stored in
        /// delegateResult and exposed through WorkerReturn once the dialog has closed.
        /// </summary>
        public delegate object WaitCallbackDelegate(object[] param);

        private WaitCallbackDelegate waitDelegate;
        private object[] waitDelegateParam;

        /// <summary>
        /// Asked whether the dialog may close: true allows the close and false keeps the window
        /// open. Whether one is supplied also decides whether the Cancel button is shown.
        /// </summary>
        public delegate bool CancelCallbackDelegate();
        private CancelCallbackDelegate cancelDelegate = null;

        /// <summary>
        /// Invoked on the UI thread after the work succeeds, with the three strings captured by the
        /// constructor.
        /// </summary>
        public delegate void RunGameCallbackDelegate(string param, string cmdLineParam, string workingDirParam);
        private RunGameCallbackDelegate runGameDelegate = null;
        private string runGameDelegateParam = null;
        private string runGameDelegateCommandLineParam = null;
        private string runGameDelegateWorkingDirParam = null;

        /// <summary>
        /// One worker per dialog instance; its DoWork and completion handlers are attached in
        /// ShowDialog.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();

        /// <summary>
        /// Set as soon as Cancel is clicked, even when the cancel callback then refuses, so
        /// OnClosing lets any later close through.
        /// </summary>
        private bool cancelled = false;
        /// <summary>
        /// Set when the work threw, so OnClosing permits the close that the completion handler
        /// requests straight afterwards.
        /// </summary>
        private bool workerFailed = false;
        public bool HasBeenCancelled
        {
            get { return cancelled; }
        }

        /// <summary>
        /// Written on the worker thread in bw_DoWork and stays null if the work threw; read
        /// WorkerReturn only after ShowDialog has returned.
        /// </summary>
        private object delegateResult = null;
        public object WorkerReturn { get { return delegateResult; } }

        /// <summary>
        /// Constructor for the script wait dialog
        /// </summary>
        public ScriptWaitDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overloaded Constructor for the script wait dialog
        /// </summary>
        public ScriptWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam)
        {
            InitializeComponent();
            waitDelegate = waitCb;
            waitDelegateParam = waitCbParam;

            this.CancelButton.Visibility = Visibility.Hidden;//No cancel callback, don't display the button
        }

        /// <summary>
        /// Overloaded Constructor for the script wait dialog
        /// </summary>
        public ScriptWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, CancelCallbackDelegate cancelCb)
        {
            InitializeComponent();
            waitDelegate = waitCb;
            waitDelegateParam = waitCbParam;
            cancelDelegate = cancelCb;

            if (cancelCb == null)
            {
                this.CancelButton.Visibility = Visibility.Hidden;//If cancelb param is null, don't display the button
            }
            else
            {
                this.CancelButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Overloaded Constructor for the script wait dialog
        /// </summary>
        public ScriptWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, CancelCallbackDelegate cancelCb, System.Windows.UIElement output)
        {
            InitializeComponent();
            waitDelegate = waitCb;
            waitDelegateParam = waitCbParam;
            cancelDelegate = cancelCb;

            // The supplied element is placed in GridOutput, so output produced for the caller can
            // appear inside the dialog.
            this.GridOutput.Children.Add(output);

            if (cancelCb == null)
            {
                this.CancelButton.Visibility = Visibility.Hidden;//If cancelb param is null, don't display the button
            }
            else
            {
                this.CancelButton.Visibility = Visibility.Visible;
            }
        }

        public ScriptWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, CancelCallbackDelegate cancelCb, System.Windows.UIElement output, RunGameCallbackDelegate runGameCb, string runGameCbParam, string runGameCbCommandLineParam, string runGameCbWorkingDirParam)
        {
            InitializeComponent();
            waitDelegate = waitCb;
            waitDelegateParam = waitCbParam;
            cancelDelegate = cancelCb;
            runGameDelegate = runGameCb;
            runGameDelegateParam = runGameCbParam;
            runGameDelegateCommandLineParam = runGameCbCommandLineParam;
            runGameDelegateWorkingDirParam = runGameCbWorkingDirParam;
            this.GridOutput.Children.Add(output);

            if (cancelCb == null)
            {
                this.CancelButton.Visibility = Visibility.Hidden;//If cancelb param is null, don't display the button
            }
            else
            {
                this.CancelButton.Visibility = Visibility.Visible;
            }
        }

        private void InitAnimation()
        {
            if (Animation.Source != null)
            {
                Uri resourceLocater = new Uri(Animation.Source.ToString());
                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(Application.GetResourceStream(resourceLocater).Stream);
                Animation.AnimatedBitmap = bmp;
            }
        }
        /// <summary>
        /// The worker is started before entering the modal loop so the work runs while the window
        /// is displayed. base.ShowDialog blocks until the window closes, and only then does the
        /// animation stop. Returns true whatever the outcome, so callers inspect HasBeenCancelled
        /// and WorkerReturn instead.
        /// </summary>
        public virtual bool? ShowDialog()
        {
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            // IsBusy keeps the same worker from being started twice; if it is busy, no window is
            // shown at all.
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();

                Animation.StartAnimate();
                base.ShowDialog();
                Animation.StopAnimate();
            }

            return true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Example: the work finished and there is no cancel callback, so the completion
            // handler has set CancelButton.IsEnabled to true and cancelDelegate is null, and the
            // close proceeds here without asking anyone.
            if (cancelled == true || workerFailed || (cancelDelegate == null && CancelButton.IsEnabled))
            {
                //Allow closure after cancel, after a failed task, or after a task without cancel callback is done
                e.Cancel = false;
                base.OnClosing(e);
                return;
            }
            // The Cancel button is enabled only after the task completes without error, so until
            // then a close request is refused; without a cancel callback the window then closes itself.
            // Otherwise the cancel callback decides, and only its true allows the close.
            if ((CancelButton.Visibility != Visibility.Visible) || (!CancelButton.IsEnabled))
            {
                //prevent the user from closing the dialog while the thread isn't done
                e.Cancel = true;
            }
            else
            {
                //the thread is done, try to close any way possible
                e.Cancel = !CheckCancel();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Raised on the UI thread that started the worker, which is why the controls can be
        /// changed here directly.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled result leaves the window open and the buttons unchanged.
            if (e.Cancelled == true)
            {
                return;
            }
            else if (e.Error != null)
            {
                // The flag is set before Close so that OnClosing's first check lets this close
                // through, whatever the Cancel button's state.
                workerFailed = true;
                this.Close();
            }
            else
            {
                //Got confirmation that the thread is done
                //Enable the cancel button
                CancelButton.IsEnabled = true;

                //Enable the device anyalyzer button
                BtnLaunchDeviceAnalyzer.IsEnabled = true;

                //Enable the event test button
                BtnLaunchEventViewer.IsEnabled = true;

                //Enable the joy control panel
                BtnLaunchJoyControlPanel.IsEnabled = true;

				//We're done, run the game if there's any provided callback
                RunGame();

                //Without a cancel callback there is no way to close the dialog, so close it now
                if (cancelDelegate == null)
                {
                    this.Close();
                }
            }
        }
		
		void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so the callback must not touch WPF controls directly. An
            // exception thrown here is caught by the worker and arrives as e.Error in the
            // completion handler.
            object res = waitDelegate(waitDelegateParam);
            delegateResult = res;
        }
        /// <summary>
        /// Static function used to create and start the wait dialog
        /// </summary>
        public static ScriptWaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, Window owner)
        {
            // The shorter overloads forward to the five-argument version, passing null for the
            // missing cancel callback or text.
            return ShowWaitDialog(waitCb, waitCbParam, null, owner, null);
        }

        public static ScriptWaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, Window owner, string waitText)
        {
            return ShowWaitDialog(waitCb, waitCbParam, null, owner, waitText);
        }

        public static ScriptWaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, CancelCallbackDelegate cancelCb, Window owner)
        {
            return ShowWaitDialog(waitCb, waitCbParam, cancelCb, owner, null);
        }

        /// <summary>
        /// Forwards to the full overload with no run-game callback and with the owner hidden during
        /// the wait.
        /// </summary>
        public static ScriptWaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, Window owner, string waitText, CancelCallbackDelegate cancelCb, UIElement output)
        {
            return ShowWaitDialog(waitCb, waitCbParam, owner, waitText, cancelCb, output, null, null, null, null, true);
        }

        public static ScriptWaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, CancelCallbackDelegate cancelCb, Window owner, string waitText)
        {
            // This path takes no output element and no run-game callback; the owner stays visible
            // and parents the dialog.
            ScriptWaitDialog WaitDlg = new ScriptWaitDialog(waitCb, waitCbParam, cancelCb);
            WaitDlg.Owner = owner;

            if (waitText != null)
            {
                WaitDlg.TextMessage.Content = waitText;
                WaitDlg.TextMessage.Visibility = Visibility.Visible;
            }
            else
            {
                WaitDlg.TextMessage.Visibility = Visibility.Collapsed;
            }

            // Blocks until the dialog closes; the returned instance then carries HasBeenCancelled
            // and WorkerReturn.
            WaitDlg.ShowDialog();

            return WaitDlg;
        }

        public static ScriptWaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, Window owner, string waitText, CancelCallbackDelegate cancelCb, UIElement output, RunGameCallbackDelegate runGameCb, string runGameCbParam, string runGameCbCmdLineParam, string runGameCbWorkingDirParam, bool HideOwner = true)
        {
            ScriptWaitDialog WaitDlg;

            // The run-game callback is kept only when an output element is supplied. With output
            // null, the three-argument constructor is used and runGameCb and its strings are not
            // passed on.
            if (output != null)
            {
                WaitDlg = new ScriptWaitDialog(waitCb, waitCbParam, cancelCb, output, runGameCb, runGameCbParam, runGameCbCmdLineParam, runGameCbWorkingDirParam);
            }
            else
            {
                WaitDlg = new ScriptWaitDialog(waitCb, waitCbParam, cancelCb);
            }

            // A hidden owner cannot parent the dialog, so the dialog takes its own taskbar entry
            // and centres on the screen; otherwise it is owned and centred on the owner.
            if (HideOwner)
            {
                if (owner != null)
                {
                    owner.Visibility = Visibility.Hidden;
                }
                WaitDlg.ShowInTaskbar = true;
                WaitDlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                WaitDlg.Owner = owner;
                WaitDlg.ShowInTaskbar = false;
                WaitDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            if (waitText != null)
            {
                WaitDlg.TextMessage.Content = waitText;
                WaitDlg.TextMessage.Visibility = Visibility.Visible;
            }
            else
            {
                WaitDlg.TextMessage.Visibility = Visibility.Collapsed;
            }

            WaitDlg.ShowDialog();

            // The owner is shown again only after the modal loop ends, whether the work succeeded,
            // failed or was cancelled.
            if (HideOwner && (owner != null))
            {
                owner.Visibility = Visibility.Visible;
            }

            return WaitDlg;
        }

        /// <summary>
        /// Without a cancel callback this returns false, so neither a Cancel click nor a close
        /// request reaching the else branch of OnClosing can close the window through this path.
        /// </summary>
        private bool CheckCancel()
        {
            if (cancelDelegate == null)
            {
                return false;//Dialog has no cancel callback
            }

            bool res = cancelDelegate();
            return res;
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            // The flag is set before asking the callback; if the callback refuses, the window
            // stays open but OnClosing will allow the next close request.
            cancelled = true;
            bool cancelRes = CheckCancel();
            if (cancelRes == true)
            {
                //Close is only possible through the cancel request
                this.Close();
            }
        }

        private void OnBnClickDeviceAnalyzer(object sender, RoutedEventArgs e)
        {
            // The file name is appended directly, so ExePath must already end with a path
            // separator for the result to name the file.
            string fileName = Parameters.ExePath + "TARGETDeviceAnalyzer.exe";
            // Launch failures such as a missing file raise SystemException subclasses, and the
            // message then shows the path that was tried.
            try
            {
                Process.Start(fileName);
            }
            catch (System.SystemException)
            {
                MessageBox.Show(FastBasic.Properties.Resources.ids_fw_swd_ErrorMessage_Text + "\n" + fileName, FastBasic.Properties.Resources.ids_fw_mw_QuestionTitle_Text.ToUpper());
            }
        }

        private void OnBnClickEventViewer(object sender, RoutedEventArgs e)
        {
            string eventTestPath = Parameters.MakeFullPath(@"Tools\EventTester.exe");

            try
            {
                Process.Start(eventTestPath);
            }
            catch (System.SystemException)
            {
                MessageBox.Show(FastBasic.Properties.Resources.ids_fw_swd_ErrorMessage_Text + "\n" + eventTestPath, FastBasic.Properties.Resources.ids_fw_mw_QuestionTitle_Text.ToUpper());
            }
        }

        private void OnBnClickLaunchJoyControlPanel(object sender, RoutedEventArgs e)
        {
            try
            {
                // joy.cpl is the Windows game controllers Control Panel applet, started through
                // the shell by name.
                Process.Start("joy.cpl");
            }
            catch (System.SystemException)
            {
                MessageBox.Show(FastBasic.Properties.Resources.ids_fw_swd_Error2Message_Text, FastBasic.Properties.Resources.ids_fw_mw_QuestionTitle_Text.ToUpper());
            }
        }

        /// <summary>
        /// Called only from the successful completion path, before the dialog may close itself, and
        /// does nothing when no run-game callback was supplied.
        /// </summary>
        private void RunGame()
        {
            if (runGameDelegate != null)
            {
                runGameDelegate(runGameDelegateParam, runGameDelegateCommandLineParam, runGameDelegateWorkingDirParam);
            }
        }
    }
}
