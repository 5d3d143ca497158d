/*
 * Collects WPF elements and writes them as a PDF, one page per element. AddPage gives an element a
 * layout if it has none. WriteReport then rasterises each element through RenderPage onto white
 * and sizes a PDF page to the element plus its margins. It draws that PNG to fill the page.
 * Failures come back as OpResult errors instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace DentalGUIHelper.Reporting
{
    /// <summary>
    /// Writes report pages to a PDF file: each page is rendered at 300 dpi and placed as an image on a PDF page of the same size.
    /// </summary>
    public class PDFReportWriter
    {
        private const double RenderDpi = 300;
        private readonly List<FrameworkElement> _pages = new List<FrameworkElement>();

        public void AddPage(FrameworkElement page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }
            // An element that was never laid out has zero ActualWidth/ActualHeight. Measuring it
            // with infinite space and arranging it at its desired size gives it its natural size,
            // so the rendered page isn't empty.
            if (page.ActualWidth <= 0 || page.ActualHeight <= 0)
            {
                page.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                page.Arrange(new Rect(page.DesiredSize));
            }
            _pages.Add(page);
        }

        private static byte[] RenderPage(FrameworkElement page, double width, double height)
        {
            // Converts WPF units to pixels at 300 dpi, rounded up: a width of 794 gives 794 × 300
            // / 96 = 2481.25, so 2482 pixels.
            int pixelWidth = (int)Math.Ceiling(width * RenderDpi / 96.0);
            int pixelHeight = (int)Math.Ceiling(height * RenderDpi / 96.0);
            RenderTargetBitmap bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, RenderDpi, RenderDpi, PixelFormats.Pbgra32);
            DrawingVisual background = new DrawingVisual();
            using (DrawingContext dc = background.RenderOpen())
            {
                // The bitmap starts fully transparent. Painting white first makes any area the
                // page doesn't cover white in the PNG, and so in the PDF.
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
            }
            bitmap.Render(background);
            bitmap.Render(page);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Writes all pages to fileName; an existing file is replaced only with overwrite. Call on the UI thread.
        /// </summary>
        public DentalConfig.OpResult WriteReport(string fileName, bool overwrite)
        {
            if (_pages.Count == 0)
            {
                return DentalConfig.OpResult.FromError("NoData");
            }
            if (File.Exists(fileName) && !overwrite)
            {
                return DentalConfig.OpResult.FromError("FileExists");
            }
            // The PNG streams stay open until after document.Save, and are disposed in finally
            // whether writing succeeded or not.
            List<MemoryStream> streams = new List<MemoryStream>();
            try
            {
                using (PdfDocument document = new PdfDocument())
                {
                    foreach (FrameworkElement page in _pages)
                    {
                        // The size includes the margins, so the bitmap and the PDF page cover the
                        // element together with its margin offset.
                        double width = page.ActualWidth + page.Margin.Left + page.Margin.Right;
                        double height = page.ActualHeight + page.Margin.Top + page.Margin.Bottom;
                        MemoryStream png = new MemoryStream(RenderPage(page, width, height));
                        streams.Add(png);
                        PdfPage pdfPage = document.AddPage();
                        // FromPresentation reads the value as 1/96-inch units, so 96 becomes 72
                        // points and the PDF page keeps the element's physical size.
                        pdfPage.Width = XUnit.FromPresentation(width);
                        pdfPage.Height = XUnit.FromPresentation(height);
                        using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage))
                        {
                            gfx.DrawImage(XImage.FromStream(png), 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                        }
                    }
                    document.Save(fileName);
                }
                return DentalConfig.OpResult.FromSuccess();
            }
            catch (Exception ex)
            {
                // Any exception from rendering, PdfSharp or the file system becomes an error
                // result instead of propagating.
                return DentalConfig.OpResult.FromError(ex);
            }
            finally
            {
                streams.ForEach(s => s.Dispose());
            }
        }
    }
}
