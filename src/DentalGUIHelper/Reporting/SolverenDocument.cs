/*
 * Holds the pages produced for one report as an MVVM Light view model, together with page size,
 * orientation, margins and name. When PageSize is set, the page size in PDF points is converted to
 * WPF units, and Width and Height swap the two sides for non-portrait orientations. Pages are
 * appended only through AddPage, which numbers them from 1 and raises PageCount so bound page
 * counters refresh. SaveAsPDF hands each page's content to PDFReportWriter in page order and
 * returns the writer's result.
 */
using GalaSoft.MvvmLight;
using PdfSharp;
using PdfSharp.Drawing;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper.Reporting
{
    /// <summary>
    /// Document containing pages
    /// </summary>
    public class SolverenDocument : ViewModelBase
    {
        private PageSize _pageSize;
        private Size _pageDimension = Size.Empty;
        private System.Printing.PageOrientation _pageOrientation = System.Printing.PageOrientation.Portrait;
        private ObservableCollection<SolverenDocumentPage> _pages = new ObservableCollection<SolverenDocumentPage>();
        /// <summary>
        /// Get/set page size
        /// <para>Assigning new size also triggers updating of _pageDimension field</para>
        /// </summary>
        public PageSize PageSize
        {
            get { return _pageSize; }
            // UpdatePageDimension runs after Set on every assignment, so Width and Height report
            // Size.Empty's infinite values until PageSize has been assigned once.
            set { Set(() => PageSize, ref _pageSize, value); UpdatePageDimension(); }
        }
        void UpdatePageDimension()
        {
            XSize XDim = PageSizeConverter.ToSize(_pageSize);
            // Converts points (72 per inch) to device-independent units (96 per inch). A side of
            // 72 points becomes 96 units, and 595 points becomes about 793.3.
            _pageDimension = new Size(XDim.Width / 72 * 96, XDim.Height / 72 * 96);
        }
        private string _documentName;
        public string DocumentName
        {
            get { return _documentName; }
            set { Set(() => DocumentName, ref _documentName, value); }
        }
        public System.Printing.PageOrientation PageOrientation
        {
            get { return _pageOrientation; }
            set { Set(() => PageOrientation, ref _pageOrientation, value); }
        }
        /// <summary>
        /// Get page margins
        /// </summary>
        public Thickness PageMargins { get; internal set; }
        public double Width
        {
            get
            {
                // Portrait returns the stored width. Any other orientation swaps in the stored
                // height, so the two sides trade places for landscape.
                if (_pageOrientation == System.Printing.PageOrientation.Portrait) return _pageDimension.Width;
                else return _pageDimension.Height;
            }
        }
        public double Height
        {
            get
            {
                if (_pageOrientation != System.Printing.PageOrientation.Portrait) return _pageDimension.Width;
                else return _pageDimension.Height;
            }
        }
        /// <summary>
        /// Get number of pages
        /// </summary>
        public int PageCount
        {
            get
            {
                if (_pages != null) return _pages.Count;
                else return 0;
            }
        }
        /// <summary>
        /// Get observable collection of pages
        /// </summary>
        public ObservableCollection<SolverenDocumentPage> Pages { get { return _pages; } }
        /// <summary>
        /// Get element indexer with element at index pos
        /// </summary>
        /// <param name="pos">0-based index to access element</param>
        public SolverenDocumentPage this[int pos]
        {
            get
            {
                // An out-of-range index gives null instead of throwing.
                if (_pages == null || pos < 0 || pos >= _pages.Count) return null;
                return _pages[pos];
            }
        }
        public SolverenDocumentPage AddPage(FrameworkElement content)
        {
            var page = new SolverenDocumentPage(this, content);
            // Numbers are 1-based and follow insertion order: the third page added gets 3.
            page.PageNumber = _pages.Count + 1;
            _pages.Add(page);
            // Needed because PageCount has no setter that would raise it. Page-count placeholders
            // bound to this property update as each page is appended.
            RaisePropertyChanged(() => PageCount);
            return page;
        }
        public DentalConfig.OpResult SaveAsPDF(string fileName)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            if (!Path.IsPathRooted(fileName)) throw new ArgumentException("PathNotRooted");
            // An empty document is returned as an error result, whereas a null or relative path
            // throws.
            if (Pages == null || Pages.Count == 0) return DentalConfig.OpResult.FromError("NoData");
            PDFReportWriter rw = new PDFReportWriter();
            foreach (var page in Pages)
            {
                // Content here is the margin-wrapped panel built by SolverenDocumentPage, so the
                // margins are part of what gets written.
                rw.AddPage(page.Content);
            }
            DentalConfig.OpResult res = rw.WriteReport(fileName, true);
            return res;
        }
    }
}
