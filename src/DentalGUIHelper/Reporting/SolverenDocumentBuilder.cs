/*
 * Collects report entries in order, then lays them out onto pages of an SolverenDocument built from
 * an SolverenDocumentConfig. Create starts a new page whenever the remaining content height runs
 * out or a collection entry still has items left. Each new page gets a copied header and footer
 * whose placeholders are filled from page bindings or config parameters. Fixed elements are placed
 * whole, while collection entries render as many template items as fit and continue on the next
 * page. Every element is measured and arranged explicitly so its height is known during layout,
 * and SaveAsPDF chains Create with the document's PDF export.
 */
using DentalConfig;
using PdfSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;

namespace DentalGUIHelper.Reporting
{
    public class SolverenDocumentBuilder
    {
        private SolverenDocumentConfig _reportConfig;
        /// <summary>
        /// Entries are only queued here. Nothing is measured or placed until Create walks them in
        /// insertion order.
        /// </summary>
        private IList<SolverenPageEntry> _pageEntries = new List<SolverenPageEntry>();
        /// <summary>
        /// Infer debug index
        /// </summary>
        private int _debugCounter;
        private SolverenDocument _doc;
        /// <summary>
        /// Page being built. PAGE_NUMBER placeholders in its header and footer bind to it.
        /// </summary>
        private SolverenDocumentPage _currentPage;
        /// <summary>
        /// Count of pages created so far. Zero selects the first-page header and footer.
        /// </summary>
        private int _pageCounter;

        public SolverenDocumentBuilder(SolverenDocumentConfig config)
        {
            if (config == null) throw new ArgumentNullException();
            _reportConfig = config;
        }
        public void AddElement(FrameworkElement el, bool dockBottomIfLast = false)
        {
            if (el == null) throw new ArgumentNullException();
            // dockBottomIfLast only takes effect if this turns out to be the last entry and it
            // lands on a page that already holds content.
            _pageEntries.Add(new SolverenPageVisualEntry(el, dockBottomIfLast));
        }
        public void AddObject (Object o, DataTemplate itemTemplate)
        {
            if (o == null) return;
            // A single object is wrapped in a one-item list so it goes through the same
            // fit-or-next-page logic as collections.
            _pageEntries.Add(new SolverenPageCollectionEntry<object>(new List<object> { o }, itemTemplate));
        }
        public void AddCollection<T>(List<T> objects, DataTemplate itemTemplate)
        {
            // Null or empty lists add nothing, so they never cause an empty page.
            if (objects == null || objects.Count == 0) return;
            _pageEntries.Add(new SolverenPageCollectionEntry<T>(objects, itemTemplate));
        }
        public SolverenDocument Create()
        {
            _doc = new SolverenDocument();
            _pageCounter = 0;
            _doc.PageOrientation = _reportConfig.PageOrientation;
            _doc.DocumentName = _reportConfig.DocumentName;
            _doc.PageMargins = _reportConfig.PageMargins;
            // Assigned last, after orientation, so the setter's dimension update is in place
            // before any page is laid out.
            _doc.PageSize = _reportConfig.PageSize;

            // Starting at zero forces the first entry to create the first page.
            double remainingContentSpace = 0;
            DockPanel currentContentContainer = null;
            // indicates the last item in the list requires a new page; see SolverenPageEntry.HasMoreContent for more info
            bool isTwoItemsOnLastPage = false;

            for (int i = 0; i < _pageEntries.Count; i++)
            {
                isTwoItemsOnLastPage = false;

                var pageEntry = _pageEntries[i];
                // A fixed element runs once. A collection repeats until all its items are placed,
                // starting a new page on each pass after the first.
                do //if the item happens to be a collection and does not fit in the remaining page space, a new page is created and content rendered again
                {
                    bool justCreatedPage = false;
                    // A new page starts when the height is used up or when the previous pass left
                    // items over, even if some height remains.
                    if (remainingContentSpace <= 0d || isTwoItemsOnLastPage)
                    {
                        currentContentContainer = CreatePageAndReturnContentPlaceholder();
                        // This is the height left after margins, header and footer, fixed by the
                        // arrange in CreatePageAndReturnContentPlaceholder.
                        remainingContentSpace = currentContentContainer.ActualHeight;
                        isTwoItemsOnLastPage = false;
                        justCreatedPage = true;
                    }
                    var el = pageEntry.Render(new Size(currentContentContainer.ActualWidth, remainingContentSpace), justCreatedPage);
                    // Bottom docking applies only to the final entry and only if it did not just
                    // open a fresh page. An entry that alone starts a new page stays at the top.
                    bool dockBottom = pageEntry.DockBottomIfLast && i == _pageEntries.Count - 1 && !justCreatedPage;
                    DockPanel.SetDock(el, dockBottom ? Dock.Bottom : Dock.Top);
                    if (dockBottom)
                    {
                        // With LastChildFill the last child takes the leftover height, and bottom
                        // alignment pushes it to the bottom of that area.
                        currentContentContainer.LastChildFill = true;
                        el.VerticalAlignment = VerticalAlignment.Bottom;
                    }
                    currentContentContainer.Children.Add(el);
                    if (_reportConfig.DebugOutput)
                    {
                        DebugWriteToFile(el);
                        _debugCounter++;
                    }
                    // Example: 840 units available, a 300 unit element leaves 540. A result of
                    // zero or less makes the next entry open a new page.
                    remainingContentSpace -= el.ActualHeight;
                    // Carries the collection's leftover state into the next pass so that pass
                    // starts on a new page.
                    isTwoItemsOnLastPage = pageEntry.HasMoreContent;
                }
                while (pageEntry.HasMoreContent);
            }
            // Each page root (the margin panel) is laid out at page size, so preview and PDF export
            // see the whole page as its DockPanel arranges it.
            foreach (var p in _doc.Pages)
            {
                p.Content.Measure(new Size(_doc.Width, _doc.Height));
                p.Content.Arrange(new Rect(0, 0, _doc.Width, _doc.Height));
            }
            // Invoke at SystemIdle returns only after the dispatcher has run pending work of
            // higher priority, such as layout and binding updates, so the returned pages are
            // settled.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.SystemIdle, new DispatcherOperationCallback(delegate { return null; }), null);
            return _doc;
        }
        public DentalConfig.OpResult SaveAsPDF(string fileName)
        {
            SolverenDocument rep = null;
            try
            {
                rep = Create();
            }
            catch (Exception ex)
            {
                // Only failures inside Create become an error result. Argument exceptions from the
                // document's SaveAsPDF still propagate to the caller.
                return DentalConfig.OpResult.FromError(new Exception("ErrorCreatingSolverenDocument", ex));
            }
            return rep.SaveAsPDF(fileName);
        }
        DockPanel CreatePageAndReturnContentPlaceholder()
        {
            // Root panel of the page. AddPage wraps it in the margin panel, which is why the
            // margins are also subtracted from the sizes below.
            DockPanel doc = new DockPanel();
            _currentPage = _doc.AddPage(doc);
            // Lets Grids with SharedSizeGroup in the header, footer and content line up their
            // columns across the page.
            Grid.SetIsSharedSizeScope(doc, true);
            doc.LastChildFill = true;

            double heightClaim = 0;
            FrameworkElement src = null;
            {
                // Vertical margins count against the content height from the start.
                heightClaim = _doc.PageMargins.Top + _doc.PageMargins.Bottom;
                double horzMarginClaim = _doc.PageMargins.Left + _doc.PageMargins.Right;

                //
                // Header
                //
                if (_pageCounter == 0 && _reportConfig.FirstPageHeader != null)
                {
                    // The first page uses FirstPageHeader only. If that is null the first page
                    // gets no header, even when PageHeader is set.
                    src = _reportConfig.FirstPageHeader;
                }
                else if (_pageCounter > 0 && _reportConfig.UseSameHeaderForAllPages && _reportConfig.FirstPageHeader != null)
                {
                    // Later pages reuse the first-page header when UseSameHeaderForAllPages is
                    // true, otherwise they use PageHeader.
                    src = _reportConfig.FirstPageHeader;
                }
                else if (_pageCounter > 0 && !_reportConfig.UseSameHeaderForAllPages && _reportConfig.PageHeader != null)
                {
                    src = _reportConfig.PageHeader;
                }
                if (src != null)
                {
                    // The Tag object is taken from the template and set on the copy, so the copy
                    // carries the same Tag instance whatever the XAML round trip produced.
                    var tag = src.Tag;
                    src = CreateCopy(src);
                    src.Tag = tag;
                    doc.Children.Add(src);
                    DockPanel.SetDock(src, Dock.Top);
                    // Placeholders are filled before measuring, so the measured height reflects
                    // the inserted values.
                    ProceedPlaceholders(src);
                    // Width is the page width minus side margins and height is unlimited, so
                    // ActualHeight is the header's natural height.
                    src.Measure(new Size(_doc.Width - horzMarginClaim, double.PositiveInfinity));
                    src.Arrange(new Rect(src.DesiredSize));
                    heightClaim += src.ActualHeight;
                }

                //
                // Footer
                //
                src = null;
                if (_pageCounter == 0 && _reportConfig.FirstPageFooter != null)
                {
                    src = _reportConfig.FirstPageFooter;
                }
                else if (_pageCounter > 0 && _reportConfig.UseSameFooterForAllPages && _reportConfig.FirstPageFooter != null)
                {
                    // Footer selection mirrors the header rules, using the
                    // UseSameFooterForAllPages flag.
                    src = _reportConfig.FirstPageFooter;
                }
                else if (_pageCounter > 0 && !_reportConfig.UseSameFooterForAllPages && _reportConfig.PageFooter != null)
                {
                    src = _reportConfig.PageFooter;
                }
                if (src != null)
                {
                    var tag = src.Tag;
                    src = CreateCopy(src);
                    src.Tag = tag;
                    doc.Children.Add(src);
                    ProceedPlaceholders(src);
                    DockPanel.SetDock(src, Dock.Bottom);
                    src.Measure(new Size(_doc.Width - horzMarginClaim, double.PositiveInfinity));
                    src.Arrange(new Rect(src.DesiredSize));
                    heightClaim += src.ActualHeight;
                }
                // Incremented after both selections, so only the very first page sees a counter of
                // zero.
                _pageCounter++;

                // Create the main content
                DockPanel content = new DockPanel();
                // Added last, so the page root's LastChildFill gives this panel the space between
                // header and footer.
                doc.Children.Add(content);
                DockPanel.SetDock(content, Dock.Top);

                // Example: page height 1000, top and bottom margins 20 each, header 80, footer 40
                // gives 1000 - 40 - 80 - 40 = 840 units of content height.
                Size availSize = new Size(_doc.Width - _doc.PageMargins.Left - _doc.PageMargins.Right,
                                          _doc.Height - heightClaim);

                // Measure and Arrange here set ActualWidth and ActualHeight, which Create reads
                // right after this returns.
                content.Measure(availSize);
                content.Arrange(new Rect(availSize));
                return content;
            }
        }
        private void ProceedPlaceholders(FrameworkElement el)
        {
            // decorate placeholders
            var labels = from l in VisualTreeConfigurator.GetLogicalChildren<Label>(el) where l.Content != null && regex.IsMatch(l.Content.ToString()) select l;
            labels.ToList().ForEach(placeholder =>
            {
                Replace(placeholder, () => placeholder.Content as string, Label.ContentProperty, o => placeholder.Content = o);
            });

            var textblocks = from l in VisualTreeConfigurator.GetLogicalChildren<TextBlock>(el) where l.Text != null && regex.IsMatch(l.Text.ToString()) select l;
            textblocks.ToList().ForEach(placeholder =>
            {
                Replace(placeholder, () => placeholder.Text, TextBlock.TextProperty, o => placeholder.Text = o == null ? null : o.ToString());
            });

            var images = from l in VisualTreeConfigurator.GetLogicalChildren<Image>(el) where l.Tag != null && regex.IsMatch(l.Tag.ToString()) select l;
            images.ToList().ForEach(placeholder =>
            {
                // For images the placeholder sits in Tag. A parameter value becomes the Source if
                // it is an ImageSource, otherwise the Source is set to null.
                Replace(placeholder, () => placeholder.Tag.ToString(), TextBlock.TextProperty, o => placeholder.Source = o == null ? null : o as System.Windows.Media.ImageSource);
            });
        }
        private void Replace(FrameworkElement Item, Func<string> GetPlaceholder, DependencyProperty BindingProperty, Action<object> SetNewContent)
        {
            var match = regex.Match(GetPlaceholder());
            // The pattern allows an empty type, as in "${Title}". Such a placeholder matches
            // neither branch below and is left unchanged.
            string type = match.Groups["type"].Value.ToLowerInvariant();
            string name = match.Groups["name"].Value;
            if (type == "v")
            {
                string propertyName = "";
                object src = null;
                switch (name)
                {
                    // Only PAGE_NUMBER and PAGE_COUNT are recognized. Any other $v name leaves
                    // propertyName empty and the element untouched.
                    case "PAGE_NUMBER": propertyName = "PageNumber"; src = _currentPage; break;
                    case "PAGE_COUNT": propertyName = "PageCount"; src = _doc; break;
                }
                if (!string.IsNullOrWhiteSpace(propertyName))
                {
                    // A OneWay binding is used instead of a copied value. Page 1's count reads 1
                    // when its page is created and shows 3 once the third page has been added.
                    var binding = new Binding(propertyName);
                    binding.Mode = BindingMode.OneWay;
                    Item.SetBinding(BindingProperty, binding);
                    Item.DataContext = src;
                }
            }
            if (type == "p")
            {
                object value = null;
                // An unknown parameter name leaves the placeholder text as it was.
                if (_reportConfig.TryGetParam(name, out value))
                {
                    SetNewContent(value);
                }
            }
        }
        /// <summary>
        /// copies an instance of a framework element (which is difficult to reuse) to another instance by using XamlWriter and XamlReader
        /// </summary>
        private static FrameworkElement CreateCopy(FrameworkElement el)
        {
            // Serializes the template to XAML and loads it back, giving each page its own element
            // instance. Expression mode keeps bindings as bindings.
            using (System.IO.StringReader stringReader = new System.IO.StringReader(FrameworkElementAsXml(el)))
            using (XmlReader xmlReader = XmlReader.Create(stringReader))
                return XamlReader.Load(xmlReader) as FrameworkElement;
        }
        private void DebugWriteToFile(FrameworkElement el)
        {
            string dir = _reportConfig.DebugOutputDirectory;
            // Debug output is skipped without error when no rooted directory is given or when
            // creating the directory fails. File write errors still propagate.
            if (String.IsNullOrEmpty(dir)) return;
            if (!System.IO.Path.IsPathRooted(dir)) return;
            if (!System.IO.Directory.Exists(dir))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(dir);
                }
                catch
                {
                    return;
                }
            }
            string lastPageFN = System.IO.Path.Combine(dir, "1.{0}.xaml");
            // Writes the whole last page as it stands after each placed element, to files named
            // 1.0.xaml, 1.1.xaml and so on in order.
            System.IO.File.WriteAllText(String.Format(lastPageFN, _debugCounter), FrameworkElementAsXml(_doc.Pages.Last().Content));
        }
        private static string FrameworkElementAsXml(FrameworkElement el)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.NamespaceHandling = NamespaceHandling.OmitDuplicates;
            settings.Indent = true;
            // Fragment conformance with no declaration, so the output is bare element XAML that
            // XamlReader can load back in CreateCopy.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.OmitXmlDeclaration = true;

            using (XmlWriter xmlWriter = XmlWriter.Create(sb, settings))
            {
                XamlDesignerSerializationManager dsm = new XamlDesignerSerializationManager(xmlWriter);
                dsm.XamlWriterMode = XamlWriterMode.Expression;
                XamlWriter.Save(el, dsm);
                return sb.ToString();
            }
        }
        /// <summary>
        /// Matches a whole string made of $, an optional single letter and {name}, ignoring case.
        /// "$v{PAGE_NUMBER}" gives type v and name PAGE_NUMBER, and "$p{Title}" gives type p. Any
        /// text before or after the placeholder means no match.
        /// </summary>
        private static Regex regex = new Regex(@"^\$(?<type>[a-z]?){(?<name>[^{]+)}$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Create calls Render and then reads HasMoreContent, so HasMoreContent must reflect the most
    /// recent Render call.
    /// </summary>
    internal abstract class SolverenPageEntry
    {
        /// <summary>
        /// Render the item with the assigned available sizes
        /// </summary>
        /// <param name="availSize"></param>
        /// <param name="forceFirstItem">On a fresh page the first item is placed even when it is taller than the page.</param>
        public abstract FrameworkElement Render(Size availSize, bool forceFirstItem);

        /// <summary>
        /// Gets a value indicating whether there is remaining content that has to be rendered on a new page
        /// </summary>
        public abstract bool HasMoreContent { get; }
        public abstract bool DockBottomIfLast { get; }
    }
    internal class SolverenPageVisualEntry : SolverenPageEntry
    {
        private bool _dockBottomIfLast;
        public FrameworkElement Visual { get; private set; }
        public override bool DockBottomIfLast { get { return _dockBottomIfLast; } }
        public SolverenPageVisualEntry(FrameworkElement visual, bool dockBottomIfLast = false)
        {
            Visual = visual;
            _dockBottomIfLast = dockBottomIfLast;
        }
        public override bool HasMoreContent
        {
            get { return false; }
        }
        public override FrameworkElement Render(Size availSize, bool forceFirstItem)
        {
            // The same Visual instance is returned on every call, and it is arranged to the full
            // available size given.
            VisualTreeConfigurator.Walk(Visual);
            Visual.Measure(availSize);
            Visual.Arrange(new Rect(availSize));
            return Visual;
        }
    }
    internal class SolverenPageCollectionEntry<T> : SolverenPageEntry
    {
        /// <summary>
        /// Indicates whether the renderer has more items which does not fit in the previous render attempt
        /// In this case, after an item is rendered, a new page is created and the renderer is told to continue rendering past the last item
        /// </summary>
        private bool _hasMoreContent;
        /// <summary>
        /// Renderer item index indicator, allows the renderer to know where it was last, when told to continue
        /// </summary>
        private int _index;
        /// <summary>
        /// Set equal to _index at the end of each render with items.
        /// </summary>
        private int _proceeded;

        public IList<T> Items { get; set; }
        public DataTemplate Template { get; set; }

        public override bool DockBottomIfLast { get { return false; } }
        public SolverenPageCollectionEntry(IList<T> items, DataTemplate template)
        {
            Items = items;
            Template = template;
        }
        public override FrameworkElement Render(Size availSize, bool forceFirstItem)
        {
            var renderedElements = new List<FrameworkElement>();
            if (Items != null && Items.Any())
            {
                var remainingHeight = availSize.Height;
                // Each item is measured at unlimited size. The loop stops at the first item that
                // does not fit, and that item is tried again on the next call.
                while (remainingHeight > 0 && _index < Items.Count)
                {
                    // evaluate the height of the element using the template
                    var el = new ContentControl();
                    el.ContentTemplate = Template;
                    el.Content = Items[_index];
                    VisualTreeConfigurator.Walk(el);
                    el.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    el.Arrange(new Rect(el.DesiredSize));
                    // An item taller than a whole page is placed alone on its fresh page, so it cannot
                    // hold the remaining items back for ever.
                    if (el.DesiredSize.Height <= remainingHeight || (forceFirstItem && renderedElements.Count == 0))
                    {
                        renderedElements.Add(el);
                        remainingHeight -= el.DesiredSize.Height;
                        _index++;
                    }
                    else
                    {
                        el = null;
                        // Discards the item that did not fit and ends the loop. _index stays on
                        // it, so the next page resumes there.
                        remainingHeight = 0;
                    }
                }
                _proceeded += _index - _proceeded;
                // Example: 600 available and item heights 250, 250, 200. The first two fit with
                // 100 left, the third does not, so _index is 2 and more content remains.
                _hasMoreContent = _index < Items.Count;
                if (!_hasMoreContent) _index = 0;
            }
            // all rendered elements are added to a dockpanel for proper spacing, and it is itself the actual content
            DockPanel content = new DockPanel();
            // Items keep their measured heights and stack from the top instead of the last one
            // stretching.
            content.LastChildFill = false;
            content.VerticalAlignment = VerticalAlignment.Top;
            foreach (var fel in renderedElements)
            {
                content.Children.Add(fel);
                DockPanel.SetDock(fel, Dock.Top);
            }
            VisualTreeConfigurator.Walk(content);
            // Measured at unlimited size, so the panel's height is just the sum of the placed
            // items (500 in the example above), which Create subtracts from the remaining space.
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            content.Arrange(new Rect(content.DesiredSize));
            return content;
        }
        public override bool HasMoreContent
        {
            get { return _hasMoreContent; }
        }
    }
}
