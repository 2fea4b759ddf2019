using FastBasic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.IO;
using System.Printing;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;


namespace FastWizard
{
    /// <summary>
    /// Provides the functionality to print the whole data
    /// </summary>    
    public partial class PrintWindow : BasicWindow
    {

        public PrintWindow()
        {
            InitializeComponent();

            // Matches the Image radio button, which is checked by default.
            StackPrintTable.Visibility = System.Windows.Visibility.Collapsed;
            StackPrintControls.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// handles the printing of the windows data view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickBtnPrint(object sender, RoutedEventArgs e)
        {
            PrintDialogEx dlg = new PrintDialogEx();
            if (dlg.ShowDialog(this) == false)
                return;

            // The window is hidden, not closed, so its panels and grids remain available to the
            // paginator. Close runs only after the wait dialog returns.
            this.Hide();

            // Save Print Selection
            // ---------------------
            PrintCapabilities printCap = dlg.PrintQueue.GetPrintCapabilities(dlg.PrintTicket);
            StackPanel printData;


            // The radio handlers keep exactly one panel visible, and that panel decides whether
            // image or table controls print.
            if (StackPrintControls.Visibility == Visibility.Visible)
                printData = StackPrintControls;
            else
                printData = StackPrintTable;

            // The printer capabilities give the imageable area used to scale each grid.
            RandomTabularPaginator paginator =
                new RandomTabularPaginator(printData, printCap,
                    new Size(dlg.PrintableAreaWidth, dlg.PrintableAreaHeight));


            // Send Ctrls To be Printed
            // ------------------------
            PrintDelegate printDelegate = delegate
            {
                // Null means the print succeeded.
                string strError = null;
                try
                {
                    dlg.PrintDocument(paginator, "TARGET Layout");
                }
                catch (Exception ex)
                {
                    strError = ex.Message;
                }
                return strError;
            };           

            // show the print Progress-Dialog
            WaitDialog.WaitCallbackDelegate workerDelegate = delegate(object[] param)
            {
                // invoke in UI-Thread, so that the print-error can be 
                // extracted if an error occurs.
                return Dispatcher.Invoke(printDelegate);
            };

            // Dispatcher.Invoke passes back the string from printDelegate, so a non-null
            // WorkerReturn is an exception message. Null means the job was written or the XPS save
            // was cancelled.
            WaitDialog dlgWait = WaitDialog.ShowWaitDialog(workerDelegate, null, 
                TargetLauncher.AppWindow, FastBasic.Properties.Resources.ids_fw_pw_WaitMsg_Text);//Printing is in progress.
            if ((dlgWait.WorkerReturn != null) && (dlgWait.WorkerReturn is String))
            {
                FastMessageBox.Show(TargetLauncher.AppWindow, FastBasic.Properties.Resources.ids_fw_pw_ErrorMsg_Text 
                    + "\n\n" + dlgWait.WorkerReturn,//Unable to Print the Selected Materials.
                    FastBasic.Properties.Resources.ids_fw_fnc_QuestionTitle_Text.ToUpper(),FastMessageBoxButton.OK,FastMessageBoxImage.Warning);
                // "Unable to PRINT the selected Materials to the selected Printer"
            }
            Close();
        }

        /// <summary>
        /// This function sets the Print data and sets the Visual for Page 1,2,...
        /// </summary>
        /// <param name="printControls">Print Content</param>
        public void SetPrintPreview(List<PrintControlBase> printControls)
        {
            StackPanel panel = null;

            foreach (PrintControlBase control in printControls)
            {
                // Controls without mapping data are neither shown nor printed.
                if (!control.HasMappingData)
                    continue;

                if (control is PrintControlTable)
                {
                    StackPrintTable.Children.Add(control);
                    panel = StackPrintTable;
                }
                else
                {
                    StackPrintControls.Children.Add(control);
                    panel = StackPrintControls;
                }
                Separator sep = new Separator();
                sep.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                sep.Height = 2;
                // A collapsed control gets a collapsed separator, so no stray line appears in its
                // place.
                if (control.Visibility == Visibility.Collapsed)
                {
                    sep.Visibility = Visibility.Collapsed;
                }

                panel.Children.Add(sep);
            }

            // remove last separator
            if (StackPrintControls != null && StackPrintControls.Children.Count > 0)
            {
                StackPrintControls.Children.RemoveAt(StackPrintControls.Children.Count - 1);
            }

            if (StackPrintTable != null && StackPrintTable.Children.Count > 0)
            {
                StackPrintTable.Children.RemoveAt(StackPrintTable.Children.Count - 1);
            }
        }

        private void OnClickRadioImageMode(object sender, RoutedEventArgs e)
        {
            // Click also fires when the button is already checked; this check leaves the panels
            // unchanged then.
            if (RadioBtnImageMode.IsChecked.Value == true)
            {
                StackPrintControls.Visibility = Visibility.Visible;
                StackPrintTable.Visibility = Visibility.Collapsed;
            }
        }

        private void OnClickRadioTableMode(object sender, RoutedEventArgs e)
        {
            if (RadioBtnTableMode.IsChecked.Value == true)
            {
                StackPrintControls.Visibility = Visibility.Collapsed;
                StackPrintTable.Visibility = Visibility.Visible;
            }
        }
        protected delegate string PrintDelegate();
    }


    public class RandomTabularPaginator : System.Windows.Documents.DocumentPaginator
    {
        private const int PageMargin = 30;
        private const int HeaderHeight = 25;

        private List<Grid> _gridList = new List<Grid>();
        private PrintCapabilities _printCapabilities;        
        private int _GridsNumber;
        private int _gridsPerPage = 1;
        private Size _PageSize = new Size();

        /// <summary>
        /// Gets the number of grids per page that can be printed on a page with the specified height.
        /// </summary>
        /// <param name="height">The height of the page, in device-independent units.</param>
        /// <returns>The number of grids per page.</returns>
        public static int SetGridsPerPage(double height)
        {
            // Always 1, so each grid gets a page of its own.
            return 1;
        }

        /// <summary>
        /// Initializes a new instance of the RandomTabularPaginator class.
        /// </summary>
        /// <param name="contentList">The panel containing the data that is to be paginated.</param>
        /// <param name="cap">The printer capabilities</param>
        /// <param name="pageSize">The pageSize</param>
        public RandomTabularPaginator(StackPanel contentList, PrintCapabilities cap, Size pageSize)
        {
            // Separators and controls without mapping data are skipped. One control can add
            // several grids, and each grid becomes its own page.
            foreach (object child in contentList.Children)
            {
                if (child is PrintControlBase)
                {
                    PrintControlBase ctrl = child as PrintControlBase;
                    if (ctrl.HasMappingData)
                    {                       
                        _gridList.AddRange(ctrl.GridElements);
                    }
                }
            }

            _printCapabilities = cap;
            // Set through the property so _gridsPerPage is computed from the height before
            // PageCount is read.
            PageSize = pageSize;
            _GridsNumber = _gridList.Count;
        }

        /// <summary>
        /// Prepares all grids in the List to be suitable for printing
        /// </summary>
        protected void PreparePrintElements()
        {
            foreach (var element in _gridList)
            {
                PreparePrintElement(element);
            }
        }

        /// <summary>
        /// Prepares the grid to be suitable for printing
        /// </summary>
        protected Rect PreparePrintElement(Grid page)
        {
            //Size and scale this element to fit within the printable area
            Rect printableArea = new Rect(PageMargin, PageMargin,
                _printCapabilities.PageImageableArea.ExtentWidth - (PageMargin * 2),
                _printCapabilities.PageImageableArea.ExtentHeight - (PageMargin * 2));

            // ActualWidth and ActualHeight come from the last layout pass, so the grid must
            // already have been laid out. With a 768x1008 imageable area the rectangle is 708x948
            // at (30,30). A 1416x500 grid gets scale min(0.5, 1.896) = 0.5.
            double scale = Math.Min(printableArea.Width / page.ActualWidth,
                                    printableArea.Height / page.ActualHeight);

            Size size = new Size(printableArea.Width, printableArea.Height);

            page.LayoutTransform = new ScaleTransform(scale, scale);
            page.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            page.VerticalAlignment = System.Windows.VerticalAlignment.Center;            
            page.Measure(size);
            // Arranging into the margin-offset rectangle centres the scaled grid inside the
            // 30-unit border.
            page.Arrange(printableArea);
            return printableArea;            
        }

        /// <summary>
        /// Gets a System.Windows.Documents.DocumentPage for the document page corresponding to the specified page number.
        /// </summary>
        /// <param name="pageNumber">The 0-based page number of the document page that is needed.</param>
        /// <returns>A DocumentPage for page pageNumber.</returns>
        public override DocumentPage GetPage(int pageNumber)
        {
            // Select the appropriate part of the Grid
            Grid page = _gridList[Math.Min(_GridsNumber - 1, pageNumber)];
            Grid currentMonth = page;            
            // The live grid is scaled and laid out again each time its page is requested, and it
            // becomes the page visual itself.
            PreparePrintElement(currentMonth);

            // Return the visual for the grid
            DocumentPage docPage = new DocumentPage(currentMonth);

            return docPage;
        }

        /// <summary>
        /// Gets a value indicating whether PageCount is the total number of pages. 
        /// </summary>
        public override bool IsPageCountValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a count of the number of document pages currently formatted.
        /// </summary>
        public override int PageCount
        {
            get
            {
                // With one grid per page the count equals the number of grids. For example, 5
                // grids give 5 pages, and no grids give 0.
                return (int)Math.Ceiling(_GridsNumber / (double)_gridsPerPage);
            }
        }


        /// <summary>
        /// Gets or sets the suggested page size. 
        /// </summary>
        public override Size PageSize
        {
            get
            {
                return _PageSize;
            }

            set
            {
                _PageSize = value;
                // Keeps the grids-per-page count in step with the page height.
                _gridsPerPage = RandomTabularPaginator.SetGridsPerPage(
                    this.PageSize.Height);
            }
        }
        
        /// <summary>
        /// Gets source content that is being paginated. 
        /// </summary>
        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }
    }



    #region TARGET Print Dialog

  
    public class PrintDialogEx
    {
        // Dimensions of the printable area of the page, set when dialog is shown
        private  double mPrintableHeight;
        private double mPrintableWidth;

        // Signals which properties, if any, have been updated since the last dialog shown
        private bool mHeightUpdated;
        private bool mWidthUpdated;

        // The printQueue as determined by the dialog
        private PrintQueue mPrintQueue;

        // The printTicket as determined by the dialog
        private PrintTicket mPrintTicket;


        // The PageRangeSelection as determined by the dialog
        private System.Windows.Controls.PageRangeSelection mPageRangeSelection;
        
        // The PageRange as determined by the dialog
        private System.Windows.Controls.PageRange mPageRange;

        /// <summary>
        /// Make sure that the PrintQueue and PrintTicket are filled in 
        ///</summary>
        private void VerifyPrintSettings()
        {
            if (mPrintQueue == null)
                mPrintQueue = DefaultPrintQueue();

            if (mPrintTicket == null)
                mPrintTicket = DefaultPrintTicket();
        }

        /// <summary>
        /// Return the default PrintQueue for this printer 
        /// </summary>
        private PrintQueue DefaultPrintQueue()
        {
            // Under code access security this lets the print-server lookup run for callers lacking
            // printing permission. The finally block revokes it on every path.
            new PrintingPermission(PrintingPermissionLevel.DefaultPrinting).Assert();
            PrintQueue pQueue = null;
            try
            {
                LocalPrintServer localPrintServer = new LocalPrintServer();

                pQueue = localPrintServer.DefaultPrintQueue;
            }
            catch (PrintSystemException)
            {
                pQueue = null;
            }
            finally
            {
                CodeAccessPermission.RevertAssert();
            }
            return pQueue;
        }

        /// <summary>
        /// Return the default PrintTicket for this printer
        /// </summary>
        private PrintTicket DefaultPrintTicket()
        {
            new PrintingPermission(PrintingPermissionLevel.DefaultPrinting).Assert();
            PrintTicket pTicket = null;
            try
            {
                if (mPrintQueue != null)
                {
                    // The user's per-queue ticket takes precedence over the driver default.
                    pTicket = mPrintQueue.UserPrintTicket;
                    if (pTicket == null)
                        pTicket = mPrintQueue.DefaultPrintTicket;
                }
            }
            catch (PrintSystemException)
            {
                pTicket = null;
            }
            finally 
            {
                CodeAccessPermission.RevertAssert();
            }

            // If the driver does not give us a PrintTicket, use an empty one
            if (pTicket == null) {
                // After VerifyPrintSettings mPrintTicket is never null, while mPrintQueue stays
                // null when no default queue could be read.
                pTicket = new PrintTicket();           
            }
            return pTicket;
        }

        /// <summary>
        /// Fill the page height and width if they are not already filled in.
        /// </summary>
        private void UpdateArea()
        {
            VerifyPrintSettings();

            PrintCapabilities capabilities = null;
            if (mPrintQueue != null)
                capabilities = mPrintQueue.GetPrintCapabilities(mPrintTicket);

            // If the printQueue does not provide a PrintCapabilities, then the 
            //  driver does not support printing. In this case, we use the default 
            // LetterSize.
            if (capabilities != null && capabilities.OrientedPageMediaWidth != null &&
                capabilities.OrientedPageMediaHeight != null)
            {
                // A null queue from VerifyPrintSettings leaves capabilities null and falls through
                // to the Letter default.
                mPrintableWidth = capabilities.OrientedPageMediaWidth.Value;
                mPrintableHeight = capabilities.OrientedPageMediaHeight.Value;
            }
            else
            {
                // Use LetterSize by default 
                mPrintableWidth = 8.5 * 96;
                // Device-independent units are 1/96 inch, so Letter is 816 x 1056.
                mPrintableHeight = 11 * 96;

                // Check that our default values are not contradicted by the PrintTicket

                // If the printTicket specifies a PageMediaSize then use these values
                if (mPrintTicket.PageMediaSize != null && 
                    mPrintTicket.PageMediaSize.Width != null &&
                    mPrintTicket.PageMediaSize.Height != null)
                {
                    mPrintableWidth = mPrintTicket.PageMediaSize.Width.Value;
                    mPrintableHeight = mPrintTicket.PageMediaSize.Height.Value;
                }

                // If the printTicket specifies a PageOrientartion then correct
                //  the portrait or landscape print options in the PrintDialog.
                if (mPrintTicket.PageOrientation != null &&
                    (mPrintTicket.PageOrientation.Value == PageOrientation.Landscape
                    || mPrintTicket.PageOrientation.Value == PageOrientation.ReverseLandscape)
                    )
                {
                    // Only the fallback size is swapped for landscape. OrientedPageMediaWidth and
                    // OrientedPageMediaHeight already account for orientation. For example, 816 x
                    // 1056 becomes 1056 x 816.
                    double temp = mPrintableWidth;
                    mPrintableWidth = mPrintableHeight;
                    mPrintableHeight = temp;
                }
            }
        }


       private  class TicketEventHandler
        {
            public TicketEventHandler(PrintTicket printTicket)
            {
                mPrintTicket = printTicket;
            }

            public void SetPrintTicket(object sender, WritingPrintTicketRequiredEventArgs args)
            {
                // Only the document-sequence level gets the user's ticket, so it applies job-wide.
                // Document and page levels keep what the writer supplies.
                if (args.CurrentPrintTicketLevel == PrintTicketLevel.FixedDocumentSequencePrintTicket)
                {
                    args.CurrentPrintTicket = mPrintTicket;
                }
            }

            private PrintTicket mPrintTicket;
        }

        /// <summary>
        /// Send the specified paginator to the default printer
        /// </summary>
        public void PrintDocument(DocumentPaginator paginator, string description)
        {
            if (paginator == null)
                throw new ArgumentNullException("paginator", "No DocumentPaginator to print");
            
            VerifyPrintSettings();
            // Queues whose full name contains "XPS" (case-sensitive) are written to a file instead
            // of being spooled.
            if (mPrintQueue.FullName.Contains("XPS"))
            {
                System.Windows.Forms.SaveFileDialog xpsDoc = new System.Windows.Forms.SaveFileDialog();
                xpsDoc.Filter = "Xps Document (*.xps) | *.xps";
                // A cancelled save dialog returns without output or exception, so the caller
                // reports no error.
                if (xpsDoc.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    XpsDocument doc = new XpsDocument(xpsDoc.FileName, FileAccess.Write);
                    XpsPackagingPolicy policy = new XpsPackagingPolicy(doc);
                    XpsSerializationManager serializationManager = new XpsSerializationManager(policy, false);
                    serializationManager.SaveAsXaml(paginator);
                    doc.Close();
                }

                return;
            }
            else
            {
                XpsDocumentWriter writer = null;

                // The assertion covers only job setup. writer.Write runs after RevertAssert.
                new PrintingPermission(PrintingPermissionLevel.DefaultPrinting).Assert();

                try
                {
                    // Sets the job name shown in the print queue.
                    mPrintQueue.CurrentJobSettings.Description = description;
                    writer = PrintQueue.CreateXpsDocumentWriter(mPrintQueue);
                    PrintDialogEx.TicketEventHandler handler = new PrintDialogEx.TicketEventHandler(mPrintTicket);

                    writer.WritingPrintTicketRequired += new WritingPrintTicketRequiredEventHandler(
                        handler.SetPrintTicket);
                }
                finally
                {
                    CodeAccessPermission.RevertAssert();
                }
                writer.Write(paginator);

                // Force a fresh UpdateArea the next time it is needed
                mPrintableWidth = 0;
                mPrintableHeight = 0;
                mWidthUpdated = false;
                mHeightUpdated = false;
            }
            
            
        }

        /// <summary>
        /// Shows the native print dialog box
        /// </summary>
        public bool ShowDialog(Window window)
        {
            // Create the actual print Dialog and send its results to us
            NativePrintDialog dlg = new NativePrintDialog();

            dlg.PrintTicket = mPrintTicket;
            dlg.PrintQueue = mPrintQueue;

            dlg.MinPage = 1;
            dlg.MaxPage = 200;
            dlg.PageRangeEnabled = false;
            // Clamps the stored range into MinPage..MaxPage. For example, (0, 350) becomes (1,
            // 200).
            dlg.PageRange = new System.Windows.Controls.PageRange(Math.Max(1, mPageRange.PageFrom), Math.Min(200, mPageRange.PageTo));

            dlg.PageRangeSelection = mPageRangeSelection;

            uint result = dlg.ShowDialog(window);

            // Queue, ticket and range are kept after setup as well, so the next ShowDialog on this
            // instance starts from them. Only a print result returns true.
            if (result == 1 || result == 2) // PRINT or PRINTSETUP
            {
                mPrintQueue = dlg.PrintQueue;
                mPrintTicket = dlg.PrintTicket;
                mPageRange = dlg.PageRange;
                mPageRangeSelection = dlg.PageRangeSelection;
            }            
            return result == 1;
        }

        /// <summary>
        /// The page range that the user has selected - only valid if the PageRangeSelection is set to PageRange
        ///</summary>
        public System.Windows.Controls.PageRange PageRange
        {
            get { return mPageRange; }
            set 
            {
                // Both ends must be at least 1.
                if (value.PageTo <= 0 || value.PageFrom <= 0)
                {
                    throw new ArgumentException("PageRange", "PageRange is not valid.");
                }
                mPageRange = value; 

                //normalize the pageRange so PageTo>=PageFrom
                if (mPageRange.PageFrom > mPageRange.PageTo)
                {
                    int pageTo = mPageRange.PageFrom;
                    mPageRange.PageFrom = mPageRange.PageTo;
                    mPageRange.PageTo = pageTo;
                }
            }
        }

        /// <summary>
        /// Which pages do you want to print
        /// </summary>
        public System.Windows.Controls.PageRangeSelection PageRangeSelection
        {
            get { return mPageRangeSelection; }
            set { mPageRangeSelection = value; }
        }

        /// <summary>
        /// Available height for the print document
        /// </summary>
        public double PrintableAreaHeight
        {
            get
            {
                // The condition reduces to !mWidthUpdated. Reading width and then height calls
                // UpdateArea once, because the width read sets mWidthUpdated. A second height read
                // in a row calls UpdateArea again, because height leaves mWidthUpdated false.
                if ((!mWidthUpdated && !mHeightUpdated) ||
                    (!mWidthUpdated && mHeightUpdated)) {

                    mWidthUpdated = false;
                    mHeightUpdated = true;
                    UpdateArea();
                }
                return mPrintableHeight;
            }
        }

        /// <summary>
        /// Available width for the print document
        ///</summary>
        public double PrintableAreaWidth
        {
            get
            {
                // The condition reduces to !mHeightUpdated, mirroring the height getter.
                // OnClickBtnPrint reads width first, so that read calls UpdateArea and the
                // following height read uses the cached value.
                if ((!mWidthUpdated && !mHeightUpdated) ||
                    (mWidthUpdated && !mHeightUpdated)) {

                    mWidthUpdated = true;
                    mHeightUpdated = false;
                    UpdateArea();
                }
                return mPrintableWidth;
            }
        }
        
        /// <summary>
        /// The printQueue to send this print job to
        ///</summary>
        public PrintQueue PrintQueue
        {
            get {
                VerifyPrintSettings();
                return mPrintQueue;}
            set { mPrintQueue = value; }
        }

        /// <summary>
        /// The PrintTicket to use for the print job 
        ///</summary>
        public PrintTicket PrintTicket
        {
            get { 
                VerifyPrintSettings();
                return mPrintTicket; }
            set { mPrintTicket = value; }
        }
    }


    #endregion TARGET Print Dialog
}
