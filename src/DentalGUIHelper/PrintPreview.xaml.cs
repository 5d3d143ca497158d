/*
 * A WPF control that shows a SolverenDocument set through the Document dependency property and
 * offers printing, PDF export and closing. DataContext is the control itself, so XAML binds to its
 * own properties. Printing paints each page's visual with a VisualBrush onto a canvas scaled to
 * fit the printer's imageable area, collecting the pages in a FixedDocument. Export asks for a
 * path seeded from SuggestedStorageDirectory and SuggestedFileName, calls Document.SaveAsPDF and
 * opens the file. Closing is only requested through the RequestClosing event, and ConfirmClosing
 * never refuses.
 */
using DentalConfig;
using DentalGUIHelper.Reporting;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Diagnostics;
using System.Printing;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Windows.Markup;
using System.Windows.Xps.Serialization;

namespace DentalGUIHelper {
    public partial class PrintPreview : UserControl, IDentalToolWindowConfirmOrRequestClosing
    {
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(SolverenDocument), typeof(PrintPreview));

        public SolverenDocument Document {
            get { return (SolverenDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        public string SuggestedStorageDirectory { get; set; }

        string _suggestedFileName;
        /// <summary>
        /// An explicitly set name wins; otherwise the document's name is used, or null when no
        /// Document is set.
        /// </summary>
        public string SuggestedFileName { 
            get {
                if (_suggestedFileName != null) {
                    return _suggestedFileName;
                }                    
                return Document?.DocumentName;
            } 
            set {
                _suggestedFileName = value;
            } 
        }

        public PrintPreview()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void bPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog dlg = new PrintDialog();

            if (dlg.ShowDialog() == true)
            {

                // https://stackoverflow.com/q/13455006
                ErrorReporting.AddSessionEvent("Printing job");

                // The orientation goes into the ticket before capabilities are read, because
                // GetPrintCapabilities takes this ticket and the imageable area depends on
                // orientation.
                dlg.PrintTicket.PageOrientation = Document.PageOrientation;
                
                // https://social.msdn.microsoft.com/Forums/en-US/c60db924-35cc-40b9-abb5-ee8b5dd2ec13/an-easy-way-to-print-wpf-windows-with-proper-scaling-the-wpf-way?forum=wpf
                // Need to scale to paper format
                FixedDocument fd = new FixedDocument();

                try {
                    PrintCapabilities capabilities = dlg.PrintQueue.GetPrintCapabilities(dlg.PrintTicket);
                    Size pageSize = new Size(dlg.PrintableAreaWidth, dlg.PrintableAreaHeight);
                    Size printableArea = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);

                    foreach (var page in this.Document.Pages) {
                        PageContent pc = new PageContent();
                        FixedPage fp = new FixedPage();

                        fp.Width = pageSize.Width;
                        fp.Height = pageSize.Height;

                        var pageVisual = page.Content;

                        VisualBrush vb = new VisualBrush(pageVisual);
                        vb.Stretch = Stretch.None;
                        vb.AlignmentX = AlignmentX.Left;
                        vb.AlignmentY = AlignmentY.Top;
                        vb.ViewboxUnits = BrushMappingMode.Absolute;
                        vb.TileMode = TileMode.None;

                        // With Stretch.None, top-left alignment and an absolute Viewbox of the
                        // document's size, the brush shows the page visual at 1:1 across the
                        // document's extent.
                        vb.Viewbox = new Rect(0, 0, Document.Width, Document.Height);

                        Canvas drawingCanvas = new Canvas();
                        // Shifting the canvas to the imageable origin keeps the drawing out of the
                        // printer's unprintable margin.
                        FixedPage.SetLeft(drawingCanvas, capabilities.PageImageableArea.OriginWidth);
                        FixedPage.SetTop(drawingCanvas, capabilities.PageImageableArea.OriginHeight);
                        // The larger ratio decides, so both sides fit and the aspect ratio is
                        // kept. For example, a 1000×800 document on a 500×500 imageable area gives
                        // 2 and 1.6, so scale 2 shrinks the canvas to 500×400. A document smaller
                        // than the area gives a scale below 1 and is enlarged.
                        double scaleX = Document.Width / printableArea.Width;
                        double scaleY = Document.Height / printableArea.Height;

                        double scale = Math.Max(scaleX, scaleY);

                        drawingCanvas.Width = Document.Width;
                        drawingCanvas.Height = Document.Height;
                        drawingCanvas.Background = vb;
                        drawingCanvas.LayoutTransform = new ScaleTransform(1 / scale, 1 / scale);
                        fp.Children.Add(drawingCanvas);

                        //https://docs.microsoft.com/en-us/dotnet/api/system.windows.documents.addchildbehavior?redirectedfrom=MSDN&view=netframework-4.8
                        ((IAddChild)pc).AddChild(fp);

                        fd.Pages.Add(pc);
                    }
                } catch (Exception ex) {
                    // Any failure while building pages shows the exception text, and clearing fd
                    // cancels the print job.
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorGeneratingPagesToPrint"] + Environment.NewLine + ex);
                    fd = null;
                }

                if (fd != null) {
                    // Without a document name, the job is named from a fixed prefix plus the
                    // current local time.
                    dlg.PrintDocument(fd.DocumentPaginator, Document.DocumentName ?? ("DentalDB-PrintReport-" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss", System.Globalization.CultureInfo.InvariantCulture)));
                }
            }
        }

        /// <summary>
        /// Shows a FixedDocument in a modal window containing a DocumentViewer.
        /// </summary>
        static void ShowPrintPreview(FixedDocument fixedDoc) {
            Window win = new Window();
            DocumentViewer viewer = new DocumentViewer();
            viewer.Document = fixedDoc;
            win.Content = viewer;
            win.ShowDialog();
        }

        private void bExportToPDF_Click(object sender, RoutedEventArgs e) {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The suggested directory is only used if it exists, so the dialog never starts in a
            // missing folder.
            if (!string.IsNullOrEmpty(SuggestedStorageDirectory) && System.IO.Directory.Exists(SuggestedStorageDirectory)) {
                saveFileDialog.InitialDirectory = SuggestedStorageDirectory;
            }
            if (!string.IsNullOrEmpty(SuggestedFileName)) {
                saveFileDialog.FileName = SuggestedFileName;
            }
            saveFileDialog.DefaultExt = "pdf";
            saveFileDialog.Filter = string.Format("{0}|*.pdf", (object)ConfigBase.Translation["FileType.PDF.Description"]);
            saveFileDialog.AddExtension = true;
            saveFileDialog.OverwritePrompt = true;
            if (!saveFileDialog.ShowDialog())
                return;

            string filename = saveFileDialog.FileName;

            ErrorReporting.AddSessionEvent("Exporting job to PDF");

            var result = Document.SaveAsPDF(filename);

            // Starting the saved file by its path opens it with the program the system associates
            // with it. A failure there only shows a message; the PDF stays written.
            if (result.Success) {
                var psi = new ProcessStartInfo(filename);
                Process p = new Process();
                p.StartInfo = psi;
                try {
                    p.Start();
                } catch (Exception ex) {
                    SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ErrorStartingPDFViewer", filename, ex.Message), ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            } else {
                SolverenMessageBox.Show(result.GetErrorMessage(), ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            RaiseRequestClosing();
        }

        /// <summary>
        /// With no subscribers this does nothing.
        /// </summary>
        public void RaiseRequestClosing() {
            RequestClosing?.Invoke(this);
        }

        public bool ConfirmClosing()
        {
            return true;
        }

        public event RequestClosingEvent RequestClosing;

        /// <summary>
        /// Runs the visual tree walk after every layout pass, not only once.
        /// </summary>
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            VisualTreeConfigurator.Walk(this);
        }
    }
}
