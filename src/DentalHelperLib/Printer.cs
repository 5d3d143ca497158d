/*
 * Prints WPF content by reducing each input to a UIElement and cutting it into pages of a
 * FixedDocument. A file name is loaded as a BitmapImage, a bitmap is wrapped in an Image control,
 * and every path ends in Print(UIElement, ...). That method shows a PrintDialog, applies the
 * orientation and builds pages with one of the two GetFixedDocument overloads, then either prints
 * or opens a preview. Failures while loading the file or building pages go to a message box
 * instead of being rethrown. The private GetScaledVisual and SaveBitmap helpers are instance
 * methods, separate from this static print path.
 */
using DentalConfig;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DentalHelperLib
{
    public class Printer
    {
        /// <summary>
        /// Prints the specified image.
        /// </summary>
        /// <param name="imageFileName">Name of the image file.</param>
        public static void Print(string imageFileName)
        {
            Print(imageFileName, false);
        }

        /// <summary>
        /// Prints the specified image.
        /// </summary>
        /// <param name="imageFileName">Name of the image file.</param>
        public static void Print(string imageFileName, bool showPreview)
        {
            // A null or empty name throws ArgumentNullException with no parameter name, before any
            // file access.
            if (string.IsNullOrEmpty(imageFileName)) throw new ArgumentNullException();

            BitmapImage imagetoPrint = null;
            try
            {
                // GetFullPath turns a relative name into an absolute path, because the Uri string
                // constructor needs an absolute URI.
                imagetoPrint = new BitmapImage(new Uri(System.IO.Path.GetFullPath(imageFileName)));
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and imagetoPrint stays null, so nothing is
                // printed.
                SolverenMessageBox.Show(ex.Message);
            }
            if (imagetoPrint != null)
                Print(imagetoPrint, showPreview);
        }

        /// <summary>
        /// Prints the specified bitmapto print.
        /// </summary>
        /// <param name="bitmaptoPrint">The bitmapto print.</param>
        public static void Print(BitmapSource bitmaptoPrint)
        {
            Print(bitmaptoPrint, false);
        }

        /// <summary>
        /// Prints the specified bitmapto print.
        /// </summary>
        /// <param name="bitmaptoPrint">The bitmapto print.</param>
        public static void Print(BitmapSource bitmaptoPrint, bool showPreview)
        {
            if (bitmaptoPrint == null) throw new ArgumentNullException();

            // The Image control lets a bare bitmap be measured, arranged and drawn through the
            // UIElement overload.
            Image imageControl = new System.Windows.Controls.Image();
            imageControl.Source = bitmaptoPrint;

            Print(imageControl, showPreview);
        }

        /// <summary>
        /// Prints the specified element2 print.
        /// </summary>
        /// <param name="element2Print">The element2 print.</param>
        public static void Print(UIElement element2Print)
        {
            // Uses portrait orientation and the DesiredSize slicing of the two-argument
            // GetFixedDocument.
            Printer.Print(element2Print, false, System.Printing.PageOrientation.Portrait, true);
        }

        /// <summary>
        /// Prints the specified element2 print.
        /// </summary>
        /// <param name="element2Print">The element2 print.</param>
        public static void Print(UIElement element2Print, bool showPreview, System.Printing.PageOrientation po = System.Printing.PageOrientation.Portrait, bool useDesiredSizeElseRendersize = true)
        {
            if (element2Print == null) throw new ArgumentNullException();

            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();
            // ShowDialog returns a nullable bool, and cancel or null counts as false, so the
            // method then does nothing.
            if ((bool)printDialog.ShowDialog().GetValueOrDefault())
            {
                FixedDocument fd = null;

                try
                {
                    // The orientation goes on the ticket before GetFixedDocument queries
                    // capabilities with that same ticket.
                    printDialog.PrintTicket.PageOrientation = po;

                    // True selects the two-argument overload; false selects the three-argument
                    // one, which slices by RenderSize.
                    if (useDesiredSizeElseRendersize)
                        fd = GetFixedDocument(element2Print, printDialog);
                    else
                        fd = GetFixedDocument(element2Print, printDialog, useDesiredSizeElseRendersize);
                }
                catch (Exception ex)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorGeneratingPagesToPrint"] + System.Environment.NewLine + ex.ToString());
                }

                // fd stays null when page building threw, so an error message is shown and nothing
                // is printed or previewed.
                if (fd != null)
                {
                    if (showPreview)
                        ShowPrintPreview(fd);
                    else
                        printDialog.PrintDocument(fd.DocumentPaginator, "");
                }
            }
        }

        /// <summary>
        /// Shows the print preview.
        /// </summary>
        /// <param name="fixedDoc">The fixed doc.</param>
        private static void ShowPrintPreview(FixedDocument fixedDoc)
        {
            Window wnd = new Window();
            System.Windows.Controls.DocumentViewer dv = new DocumentViewer();
            dv.Document = fixedDoc;
            wnd.Content = dv;
            // ShowDialog blocks until the preview window is closed.
            wnd.ShowDialog();
        }

        /// <summary>
        /// Gets the fixed document.
        /// </summary>
        /// <param name="toPrint">To print.</param>
        /// <param name="printDialog">The print dialog.</param>
        /// <returns></returns>
        private static FixedDocument GetFixedDocument(UIElement toPrint, PrintDialog printDialog)
        {
            // The capabilities give the printer's imageable area: its origin offsets and its
            // extent for this ticket.
            System.Printing.PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

            // pageSize is the size given to each FixedPage; pageSize2, the imageable extent, sizes
            // the canvas and sets the slice height.
            Size pageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
            Size pageSize2 = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
            FixedDocument fixedDoc = new FixedDocument();

            // Measuring with infinite space gives the element its natural size, unconstrained by
            // the page. Arranging at that size lets the VisualBrush render the full layout.
            toPrint.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            toPrint.Arrange(new Rect(new Point(0, 0), toPrint.DesiredSize));
            Size visualSize = toPrint.DesiredSize;

            // Each pass makes one page, and y advances by the imageable height minus 38, so
            // neighbouring slices overlap by 38 units. Example: height 1000 and an element 2500
            // tall give y = 0, 962 and 1924, so three pages. An element of height 0 yields a
            // document with no pages.
            for (double y = 0; y < visualSize.Height; y += (pageSize2.Height - 38))
            {
                var vBrush = new VisualBrush(toPrint);
                vBrush.Stretch = Stretch.None;
                vBrush.AlignmentX = AlignmentX.Left;
                vBrush.AlignmentY = AlignmentY.Top;
                // Absolute units make the Viewbox use the element's own coordinates. With
                // Stretch.None and top-left alignment, each page shows an unscaled window starting
                // at y. Content wider than the imageable width is cut off.
                vBrush.ViewboxUnits = BrushMappingMode.Absolute;
                vBrush.TileMode = TileMode.None;
                vBrush.Viewbox = new Rect(0, y, pageSize2.Width, pageSize2.Height);

                PageContent pageContent = new PageContent();
                FixedPage page = new FixedPage();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
                fixedDoc.Pages.Add(pageContent);

                page.Width = pageSize.Width;
                page.Height = pageSize.Height;
                var surface = new Canvas();
                // The canvas sits at the imageable origin, so each slice lands inside the
                // printer's margins.
                FixedPage.SetLeft(surface, capabilities.PageImageableArea.OriginWidth);
                FixedPage.SetTop(surface, capabilities.PageImageableArea.OriginHeight);
                surface.Width = pageSize2.Width;
                surface.Height = pageSize2.Height;
                surface.Background = vBrush;

                page.Children.Add(surface);
            }

            return fixedDoc;
        }

        /// <summary>
        /// Gets the fixed document.
        /// </summary>
        /// <param name="toPrint">To print.</param>
        /// <param name="printDialog">The print dialog.</param>
        /// <param name="useDesiredSizeElseRendersize">if set to <c>true</c> [use desired size else rendersize].</param>
        /// <returns></returns>
        private static FixedDocument GetFixedDocument(UIElement toPrint, PrintDialog printDialog, bool useDesiredSizeElseRendersize)
        {
            System.Printing.PrintCapabilities capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);

            Size pageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
            Size pageSize2 = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
            FixedDocument fixedDoc = new FixedDocument();

            toPrint.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            toPrint.Arrange(new Rect(new Point(0, 0), toPrint.DesiredSize));
            // This overload measures the pages by RenderSize, the size set by the Arrange above.
            Size visualSize = toPrint.RenderSize;

            // Slices step by the full imageable height with no overlap.
            for (double y = 0; y < visualSize.Height; y += pageSize2.Height)
            {
                var vBrush = new VisualBrush(toPrint);
                vBrush.Stretch = Stretch.None;
                vBrush.AlignmentX = AlignmentX.Left;
                vBrush.AlignmentY = AlignmentY.Top;
                vBrush.ViewboxUnits = BrushMappingMode.Absolute;
                vBrush.TileMode = TileMode.None;
                // The viewbox starts at y and spans the element's full size. With Stretch.None
                // nothing is scaled, and the canvas bounds clip the slice to one page.
                vBrush.Viewbox = new Rect(0, y, visualSize.Width, visualSize.Height);

                PageContent pageContent = new PageContent();
                FixedPage page = new FixedPage();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
                fixedDoc.Pages.Add(pageContent);

                page.Width = pageSize.Width;
                page.Height = pageSize.Height;
                var surface = new Canvas();
                FixedPage.SetLeft(surface, capabilities.PageImageableArea.OriginWidth);
                FixedPage.SetTop(surface, capabilities.PageImageableArea.OriginHeight);
                surface.Width = pageSize2.Width;
                surface.Height = pageSize2.Height;
                surface.Background = vBrush;

                page.Children.Add(surface);
            }

            return fixedDoc;
        }

        /// <summary>
        /// A scale of exactly 1.0 returns the input visual itself. Otherwise the input's Drawing is
        /// redrawn into a new visual. Because the translate is pushed first, the drawing is scaled
        /// first and then offset, so left and top are not scaled. Example: scale 0.5 and left 10
        /// move x = 100 to 60.
        /// </summary>
        private DrawingVisual GetScaledVisual(DrawingVisual DrawingVisual, double scale, double left, double top)
        {
            if (scale == 1.0d)
                return DrawingVisual;

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.PushTransform(new TranslateTransform(left, top));
                drawingContext.PushTransform(new ScaleTransform(scale, scale));
                drawingContext.DrawDrawing(DrawingVisual.Drawing);
            }
            return drawingVisual;
        }

        /// <summary>
        /// Writes the bitmap as a single frame, choosing the encoder from the file extension, then
        /// passes the file to Process.Start. It returns false when the directory does not exist,
        /// when the extension is unknown, or when any exception occurs.
        /// </summary>
        private bool SaveBitmap(RenderTargetBitmap oBitmap, string sFileName)
        {
            try
            {
                FileInfo oFile = new FileInfo(sFileName);

                if (!Directory.Exists(oFile.DirectoryName))
                {
                    return false;
                }

                if (File.Exists(sFileName))
                {
                    // Resetting the attributes to Normal clears a read-only flag so the existing
                    // file can be overwritten.
                    File.SetAttributes(sFileName, System.IO.FileAttributes.Normal);
                }

                // The extension is compared in lower case, so ".PNG" matches, while ".jpeg" and
                // ".tiff" match no case.
                String sExt = Path.GetExtension(sFileName).ToLowerInvariant();
                BitmapEncoder oEncoder = null;

                // OpenOrCreate creates the file before the extension is checked, so an unknown
                // extension leaves an empty file behind.
                using (FileStream oFs = new FileStream(sFileName, FileMode.OpenOrCreate))
                {
                    switch (sExt)
                    {
                        case ".bmp":
                            oEncoder = new BmpBitmapEncoder();
                            break;
                        case ".gif":
                            oEncoder = new GifBitmapEncoder();
                            break;
                        case ".jpg":
                            oEncoder = new JpegBitmapEncoder();
                            break;
                        case ".png":
                            oEncoder = new PngBitmapEncoder();
                            break;
                        case ".tif":
                            oEncoder = new TiffBitmapEncoder();
                            break;
                        case ".wmp":
                            oEncoder = new WmpBitmapEncoder();
                            break;
                    }

                    if (oEncoder == null)
                        return false;

                    oEncoder.Frames.Add(BitmapFrame.Create(oBitmap));
                    // OpenOrCreate does not truncate, so SetLength(0) removes old bytes that would
                    // otherwise remain past the end of a shorter new image.
                    oFs.SetLength(0);
                    oEncoder.Save(oFs);
                    oFs.Close();

                    // The file is already written here, but an exception from Process.Start still
                    // makes the method return false.
                    System.Diagnostics.Process.Start(sFileName);

                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
