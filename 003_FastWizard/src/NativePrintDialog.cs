using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace FastWizard
{
    /// <summary>
    /// The print dialog that PrintDialogEx shows. WPF's PrintDialog does the work; it opens over
    /// the active window.
    /// </summary>
    public class NativePrintDialog
    {
        public PrintTicket PrintTicket;
        public PrintQueue PrintQueue;
        public uint MinPage = 1;
        public uint MaxPage = 1;
        public bool PageRangeEnabled = false;
        public PageRange PageRange;
        public PageRangeSelection PageRangeSelection = PageRangeSelection.AllPages;

        /// <summary>
        /// Gives 1 (print) when the user confirms, and the fields then hold the user's choices;
        /// otherwise 0. WPF's dialog has no separate setup result (2).
        /// </summary>
        public uint ShowDialog(Window window)
        {
            PrintDialog dlg = new PrintDialog();
            if (PrintQueue != null)
                dlg.PrintQueue = PrintQueue;
            if (PrintTicket != null)
                dlg.PrintTicket = PrintTicket;
            dlg.MinPage = MinPage;
            dlg.MaxPage = MaxPage;
            dlg.UserPageRangeEnabled = PageRangeEnabled;
            if (PageRange.PageFrom >= 1 && PageRange.PageTo >= 1)
                dlg.PageRange = PageRange;
            dlg.PageRangeSelection = PageRangeSelection;

            if (dlg.ShowDialog() != true)
                return 0;

            PrintQueue = dlg.PrintQueue;
            PrintTicket = dlg.PrintTicket;
            PageRange = dlg.PageRange;
            PageRangeSelection = dlg.PageRangeSelection;
            return 1;
        }
    }
}
