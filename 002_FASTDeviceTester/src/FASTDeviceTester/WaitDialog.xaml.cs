using System;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Drawing;



namespace FASTDeviceTester
{
	/// <summary>
    /// This class can be used to show a Modal "Please Wait" dialog. 
    /// It provides several overloads a non-cancelable or cancelable "please wait" dialog.
    /// 
    /// Use the ShowWaitDialog() static methods to create and diaplay the dialog.
    /// </summary>
    public partial class WaitDialog
    {
		/// <summary>
		/// The handlers for this worker are attached on every ShowDialog call, so each instance is
		/// meant to be shown once.
		/// </summary>
		private BackgroundWorker bw = new BackgroundWorker();

        /// <summary>
        /// Delegate to execute in the background thread. Called by the ShowDialog() method.
        /// </summary>
        /// <param name="param">Array of parameters as an object array. Specify
        /// in the constructor or the ShowWaitDialog() methods.</param>
        /// <returns>An optional return value.</returns>
        public delegate Object WaitCallbackDelegate(object[] param);


		private WaitCallbackDelegate waitDelegate;
		private object[] waitDelegateParam;

        /// <summary>
        /// Callback delegate definition for the optional cancel
        /// method. Allows for actually stopping the execution
        /// of the code that was spawned (in the waitDelegate)
        /// by either doing it here or more likely by
        /// setting a property.
        /// Return false if the cancel should not
        /// occur or true if the window should close.
        /// </summary>
		public delegate bool CancelCallbackDelegate();


		private CancelCallbackDelegate cancelDelegate;


		private bool cancelled;

		/// <summary>
		/// Property that determines whether this form has
		/// been cancelled.
		/// </summary>
		public bool HasBeenCancelled
		{
			get { return cancelled; }
		}


		private object delegateResult;

		private Exception workerError;

		/// <summary>
		/// Readonly property that contains the return value of the wait delegate.
		/// Will return null if the delegate has not finished or returned no value.
		/// </summary>
		public object WorkerReturn
		{
			get { return delegateResult; }
		}


		
		/// <summary>
		/// This constructor sets no wait delegate and does not load the animation. The cancel
		/// button keeps its XAML visibility.
		/// </summary>
		public WaitDialog()
		{
			InitializeComponent();
		}


		/// <param name="waitCb">Delegate that is executed inside of the Wait dialog.
		/// Code in this delegate runs in a background thread.
		/// </param>
		/// <param name="waitCbParam">Parameter array to be passed to the delegate</param>
		public WaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam)
		{
			InitializeComponent();
			// Must follow InitializeComponent, because Animation is created there.
			InitAnimation();
			waitDelegate = waitCb;
			waitDelegateParam = waitCbParam;
			// hide the cancel button if we don't have a callback
			CancelButton.Visibility = Visibility.Hidden; 
		}


		/// <param name="waitCb">Delegate that is executed inside of the Wait dialog.
		/// Code in this delegate runs in a background thread.
		/// </param>
		/// <param name="waitCbParam">Param array to be passed to the delegate</param>
		/// <param name="cancelCb">Delegate that is called when the Cancel button 
		/// is pressed. call occurs in the UI thread.
		/// Return true if closing the window is okay or false
		/// if closing should not occur.</param>
		public WaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam,
						CancelCallbackDelegate cancelCb)
		{
			InitializeComponent();
			InitAnimation();

			waitDelegate = waitCb;
			waitDelegateParam = waitCbParam;
			cancelDelegate = cancelCb;

			// hide the cancel button if we don't have a callback
			if (cancelCb == null)
				CancelButton.Visibility = Visibility.Hidden; 
			else
				CancelButton.Visibility = Visibility.Visible;
		}

		private void InitAnimation()
		{
			if (Animation.Source != null)
			{
				// Source must name an application resource. Its stream is read into a
				// System.Drawing bitmap for AnimatedBitmap.
				Uri iconuri = new Uri(Animation.Source.ToString());
				Bitmap bitmap = new Bitmap(Application.GetResourceStream(iconuri).Stream);
				Animation.AnimatedBitmap = bitmap;
			}
		}
 
		/// <summary>
		/// Shows the form modally and executes the 
		/// callback delegate passed to the constructor in a background thread
		/// </summary>
		public virtual bool? ShowDialog()
		{			
			bw.WorkerReportsProgress = true;
			bw.WorkerSupportsCancellation = true; 
			bw.DoWork += new DoWorkEventHandler(bw_DoWork); 
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted); 
			
			// *** Kick off the worker thread
			
			if (!bw.IsBusy)
			{
				// The worker starts before the modal loop. Its completion is posted to the UI
				// thread, so the Close in bw_RunWorkerCompleted is handled once base.ShowDialog is
				// pumping.
				bw.RunWorkerAsync();
				Animation.StartAnimate();				
				// If Cancel closes the window, this returns while the worker may still run.
				// Stopping that work is left to the cancel delegate, and WorkerReturn can still be
				// null.
				base.ShowDialog();	// show dialog will not return until dialog closes
  				Animation.StopAnimate();
			}
			if (workerError != null)
				throw workerError;
			// Always true when it returns. Callers read HasBeenCancelled and WorkerReturn
			// instead.
			return true;
		}

		#region ShowDialog overrides Threaded


		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled == true )
			{
				return;
			}
			else if( e.Error != null ) 
			{
				// An exception from the wait delegate lands here. It is kept and rethrown by
				// ShowDialog once the dialog has closed.
				workerError = e.Error;
				this.Close();				
			}
			else
			{			
				this.Close();				
			}
		  return;
		}

		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs on a thread-pool thread, so the delegate must not touch UI elements.
			delegateResult = waitDelegate(waitDelegateParam) ;
		}


		#endregion


		/// <summary>
		/// Static method that allows showing of this dialog in a single line.
		/// </summary>
		/// <param name="waitCb">Delegate that is executed inside of the Wait dialog.
		/// Code in this delegate runs in a background thread.
		/// </param>
		/// <param name="waitCbParam">Param array to be passed to the callback delegate</param>
		/// <param name="owner">Owner form that is the parent of this form.</param>
		public static WaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb,object[] waitCbParam, Window owner)
		{
			return ShowWaitDialog(waitCb, waitCbParam, null, owner, null);
		}
		/// <summary>
		/// Static method that allows showing of this dialog in a single line.
		/// </summary>		
		/// <param name="waitCb">Delegate that is executed inside of the Wait dialog.
		/// Code in this delegate runs in a background thread.
		/// </param>
		/// <param name="waitCbParam">Param array to be passed to the callback delegate</param>
		/// <param name="owner">Owner form that is the parent of this form.</param>
		/// <param name="waitText">An optional string that is displayed.</param>
		public static WaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam, Window owner, string waitText)
		{
			return ShowWaitDialog(waitCb, waitCbParam, null, owner, waitText);
		}

		/// <summary>
		/// Static method that allows showing of this dialog in a single line.
		/// </summary>
		/// <param name="waitCb">Delegate that is executed inside of the Wait dialog.
		/// Code in this delegate runs in a background thread.
		/// </param>
		/// <param name="waitCbParam">Param array to be passed to the callback delegate</param>
		/// <param name="cancelCb">Allows specifying a delegate that is invoked when the cancel button is clicked.
		/// If you specify null the button is hidden</param>
		/// <param name="owner">Owner form that is the parent of this form.</param>
		public static WaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam,
												CancelCallbackDelegate cancelCb,
												Window owner)
		{
			return ShowWaitDialog(waitCb, waitCbParam, cancelCb, owner, null);
		}

		/// <summary>
		/// Static method that allows showing of this dialog in a single line.
		/// </summary>
		/// <param name="waitCb">Delegate that is executed inside of the Wait dialog.
		/// Code in this delegate runs in a background thread.
		/// </param>
		/// <param name="waitCbParam">Param array to be passed to the callback delegate</param>
		/// <param name="cancelCb">Allows specifying a delegate that is invoked when the cancel button is clicked.
		/// Return true if closing the window is okay or false
		/// if closing should not occur. 
		/// If you specify null the button is hidden</param>
		/// <param name="owner">Owner form that is the parent of this form.</param>
		/// <param name="waitText">Optional text displayed in the window. If null the message is collapsed.</param>
		public static WaitDialog ShowWaitDialog(WaitCallbackDelegate waitCb, object[] waitCbParam,
												CancelCallbackDelegate cancelCb,
												Window owner, 
												string waitText)
		{
			// With a null cancelCb, the constructor hides the cancel button.
			WaitDialog Wait = new WaitDialog(waitCb,waitCbParam,cancelCb);
			Wait.Owner = owner;

			// Only null collapses the message. An empty string still takes up a visible row.
			if (waitText != null)
			{
				Wait.TextMessage.Text = waitText;
				Wait.TextMessage.Visibility = Visibility.Visible;
			}
			else
				Wait.TextMessage.Visibility = Visibility.Collapsed;

			// Blocks until the dialog closes. The returned instance is already closed and serves
			// only to read the results.
			Wait.ShowDialog();
			return Wait;
		}


		private void OnCancelClicked(object sender, RoutedEventArgs e)
       {
           // Set even when no delegate exists or the delegate refuses to close.
           cancelled = true;

           if (cancelDelegate == null)
               return;

           // Runs on the UI thread. Only true closes the window.
           bool? result = cancelDelegate();
           if (result == true)
               Close();
       }
    }
}
