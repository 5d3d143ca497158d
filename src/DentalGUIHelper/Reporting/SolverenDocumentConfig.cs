/*
 * Holds the layout settings and named parameters that SolverenDocumentBuilder reads while building
 * a document. Defaults are A4 portrait with 20-unit margins on every side, and both header and
 * footer flags default to false.
 */
using GalaSoft.MvvmLight;
using PdfSharp;
using System.Collections.Generic;
using System.Windows;

namespace DentalGUIHelper.Reporting
{
    public class SolverenDocumentConfig
    {
        private PdfSharp.PageSize _pageSize = PageSize.A4;
        private System.Printing.PageOrientation _pageOrientation = System.Printing.PageOrientation.Portrait;
        private Thickness _pageMargins = new Thickness(20);
        /// <summary>
        /// Values for $p{name} placeholders. Keys use the default case-sensitive string comparison,
        /// even though the placeholder pattern itself ignores case.
        /// </summary>
        private Dictionary<string, object> Params = new Dictionary<string, object>();

        public PdfSharp.PageSize PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        public System.Printing.PageOrientation PageOrientation
        {
            get
            {
                return _pageOrientation;
            }
            set
            {
                _pageOrientation = value;
            }
        }
        public FrameworkElement FirstPageHeader { get; set; }
        public FrameworkElement PageHeader { get; set; }
        /// <summary>
        /// When true, pages after the first reuse FirstPageHeader and PageHeader is ignored.
        /// </summary>
        public bool UseSameHeaderForAllPages { get; set; }
        public FrameworkElement FirstPageFooter { get; set; }
        public FrameworkElement PageFooter { get; set; }
        public bool UseSameFooterForAllPages { get; set; }
        public string DocumentName { get; set; }
        public Thickness PageMargins
        {
            get
            {
                return _pageMargins;
            }
            set
            {
                _pageMargins = value;
            }
        }

        public bool DebugOutput { get; set; }
        public string DebugOutputDirectory { get; set; }
        public void AddParam(string key, object value)
        {
            // Uses indexer assignment, so adding an existing key replaces its value instead of
            // throwing.
            Params[key] = value;
        }
        public object GetParam(string key)
        {
            // Throws KeyNotFoundException for a missing key. TryGetParam below is the non-throwing
            // form that the builder uses.
            return Params[key];
        }
        public bool TryGetParam(string key, out object value)
        {
            return Params.TryGetValue(key, out value);
        }
    }
}
