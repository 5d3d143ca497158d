/*
 * Represents one page of an SolverenDocument and exposes its content and 1-based number as bindable
 * properties. The constructor is internal, so pages are created through SolverenDocument.AddPage,
 * which assigns PageNumber afterwards.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper.Reporting
{
    public class SolverenDocumentPage : ViewModelBase
    {
        private FrameworkElement _content;
        private int _pageNumber;

        /// <summary>
        /// Page content
        /// </summary>
        public FrameworkElement Content
        {
            get { return _content; }
            set { Set(() => Content, ref _content, value); }
        }
        public SolverenDocument Document { get; private set; }
        internal SolverenDocumentPage(SolverenDocument doc, FrameworkElement content)
        {
            Document = doc;
            // The content is wrapped in a DockPanel whose margin is copied from the document at
            // construction time, so later changes to PageMargins do not affect pages that already
            // exist.
            DockPanel panel = new DockPanel();
            panel.Margin = doc.PageMargins;
            panel.Children.Add((UIElement)content);
            Content = panel;
        }

        public int PageNumber
        {
            get { return _pageNumber; }
            set { Set(() => PageNumber, ref _pageNumber, value); }
        }
    }
}
