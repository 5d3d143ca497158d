/*
 * Rotates an encoded image by any angle and re-encodes the result in memory, and writes such a
 * stream to a file. CreateRotateImageMemoryStream decodes the input and hands it to RotateImage,
 * which draws it onto a canvas sized to fit the rotated image. The result is saved in the source's
 * encoded format. SaveToFileAsImage rewinds before copying, so the returned stream can be passed
 * to it directly.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
    
namespace DentalConfig.Utils
{
    public class ImageUtils
    {
        /// <summary>
        /// The caller owns the returned MemoryStream, which is left positioned at its end. The
        /// input stream is not closed here.
        /// </summary>
        public static Stream CreateRotateImageMemoryStream(Stream s, double angle) {
            using (var img = Image.FromStream(s))
            using (Bitmap bitmap = RotateImage(img, (float)angle)) {
                MemoryStream mst = new MemoryStream();
                bitmap.Save(mst, img.RawFormat);
                return mst;
            }
        }

        private static Bitmap RotateImage(Image b, float Angle) {
            float moveToOriginX = b.Width / 2.0f;
            float moveToOriginY = b.Height / 2.0f;

            // Degrees are converted to negated radians. Only the bounding box is taken from these
            // points, and that box has the same size for either sign.
            float alpha = (float)(Math.PI * (-1.0 * Angle / 180.0));

            PointF[] orig_rect = new PointF[4];

            //region corners
            orig_rect[0] = new PointF(-moveToOriginX, -moveToOriginY);
            orig_rect[1] = new PointF(moveToOriginX, -moveToOriginY);
            orig_rect[2] = new PointF(moveToOriginX, moveToOriginY);
            orig_rect[3] = new PointF(-moveToOriginX, moveToOriginY);

            // Rotates the corners about the image center. Example: a 100x50 image at 90 degrees
            // has corners (±50, ±25), which become (±25, ±50), giving a 50 by 100 canvas.
            for (int j = 0; j < 4; j++) {
                PointF point = orig_rect[j];
                orig_rect[j] = new PointF((float)(point.X * Math.Cos(alpha) - point.Y * Math.Sin(alpha)),
                                          (float)(point.X * Math.Sin(alpha) + point.Y * Math.Cos(alpha)));
            }

            PointF origin = orig_rect[0];
            float minX = origin.X;
            float maxX = origin.X;
            float minY = origin.Y;
            float maxY = origin.Y;

            for (int j = 1; j < 4; j++) {
                PointF point = orig_rect[j];
                minX = Math.Min(minX, point.X);
                maxX = Math.Max(maxX, point.X);
                minY = Math.Min(minY, point.Y);
                maxY = Math.Max(maxY, point.Y);
            }

            SizeF newSize = new SizeF(maxX - minX, maxY - minY);

            //create a new empty bitmap to hold rotated image
            Bitmap rotatedImage = new Bitmap((int)Math.Ceiling(newSize.Width), (int)Math.Ceiling(newSize.Height));
            // Matching the DPI makes DrawImage, which scales by resolution, draw the source at its
            // pixel size.
            rotatedImage.SetResolution(b.HorizontalResolution, b.VerticalResolution);
            using (Graphics g = Graphics.FromImage(rotatedImage)) {
                // Transforms apply to points in reverse call order: shift by half the source size,
                // rotate clockwise by Angle, then move to the canvas center. The source's center
                // therefore lands on the canvas center.
                g.TranslateTransform(newSize.Width / 2.0f, newSize.Height / 2.0f);
                g.RotateTransform(Angle);
                g.TranslateTransform(-b.Width / 2.0f, -b.Height / 2.0f);
                g.DrawImage(b, 0, 0);
            }
            return rotatedImage;
        }

        public static void SaveToFileAsImage(string destPath, Stream s) {
            // The stream must be seekable. FileMode.Create overwrites an existing file.
            s.Seek(0, SeekOrigin.Begin);
            using (var fs = new FileStream(destPath, FileMode.Create, FileAccess.Write)) {
                s.CopyTo(fs);
            }
        }

    }
}
