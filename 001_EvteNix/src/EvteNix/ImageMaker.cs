using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace EvteNix
{
    /// <summary>
    /// Renders text into a bitmap image using a given .NET font
    /// </summary>
    internal static class ImageMaker
    {
        /// <summary>
        /// Create a font image of a string for a given font from the text
        ///  </summary>
        /// <param name="fontName">Name of the font</param>
        /// <param name="text">The text to make into the image</param>
        /// <param name="emSize">Size of the font in em units (usually points)</param>
        /// <param name="dpi">DPI of the output image</param>
        /// <param name="imageFormat">
        /// The image format, valid values are "bmp", "gif", "jpeg", "png". 
        /// Also accepts "jpg" for "jpeg"
        /// </param>
        public static byte[] ToImageBytes(
            string fontName,
            string text,
            float emSize,
            float dpi = 96f,
            string imageFormat = "png")
        {
            // if no text at all, return nothing
            if (String.IsNullOrEmpty(text))
            {
                return null;
            }

            // create the font object with the font to be used
            using (var font = new Font(fontName, emSize))
            {
                // if a font was requested that doesn't exist,
                // render the requested font name instead of the text
                if (!String.Equals(font.Name, fontName, StringComparison.CurrentCultureIgnoreCase))
                {
                    text = "%%" + fontName + "%%";
                }

                // create a temporary bitmap
                SizeF stringSize;
                using (var bitmap = new Bitmap(1, 1, PixelFormat.Format32bppRgb))
                {
                    // set the requested DPI for the bitmap
                    bitmap.SetResolution(dpi, dpi);

                    // create a temporary DrawingGraphics from teh temporary bitmap
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        // use "type" anti-aliasing for a sharper image
                        graphics.TextRenderingHint =
                            System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        

                        // figure out the number of pixels it will take to
                        // draw the text at this font size and DPI
                        stringSize = graphics.MeasureString(text, font);
                    }
                }

                // create a bitmap that corresponds to the size of the
                // rendering and just large enough to hold the image
                using (var bitmap = new Bitmap(
                    (int)stringSize.Width,
                    (int)stringSize.Height,
                    PixelFormat.Format32bppRgb))
                {
                    

                    // set the requested DPI for the bitmap
                    bitmap.SetResolution(dpi, dpi);

                    // create a DrawingGraphics for this bitmap
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        // these values are reasonable for good quality text renderings
                        graphics.SmoothingMode = 
                            System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graphics.TextRenderingHint = 
                            System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                        // draw white background
                        graphics.Clear(Color.White);

                        // convert the font size from points-size to pixel size
                        // its got to be the pixel value because that's how Graphics class
                        // addString method wants it, so in order to convert points to pixels,
                        // need the DrawingGraphics's dpi, in order to convert inches to pixels
                        var emPixels = (font.SizeInPoints / 72) * graphics.DpiX;

                        // use a GraphicsPath to make the font outline vector shapes
                        using (var graphicsPath = new System.Drawing.Drawing2D.GraphicsPath())
                        {
                            // This method accepts the emSize in pixels rather than points
                            // so pay attention where we're putting this into the bitmap that
                            // by default already has a dpi of 96, so we have to adjust 
                            // from points to pixels at 96dpi, if this is a printer being
                            // rendered, then we have to adjust for the printer DPI
                            graphicsPath.AddString(
                                text,
                                font.FontFamily,
                                (int)FontStyle.Regular,
                                emPixels,
                                new Point(0, 0),
                                StringFormat.GenericTypographic);

                            // draw the text with a black brush
                            graphics.FillPath(Brushes.Black, graphicsPath);
                        }

                        // save the bitmap to the memory as a transport image encoded
                        // by the appropriate transport encoder (PNG, JPEG, etc.)
                        using (var imageStream = new MemoryStream())
                        {
                            System.Drawing.Imaging.ImageFormat imfmt = null;
                            string imf;
                            imf = imageFormat.ToLower();
                            if (imf.Equals("png")) {
                                imfmt = System.Drawing.Imaging.ImageFormat.Png;
                            }
                            else if ((imf.Equals("jpeg")) || (imf.Equals("jpg"))) {
                                imfmt = System.Drawing.Imaging.ImageFormat.Jpeg;
                            }
                            else if (imf.Equals("gif")) {
                                imfmt = System.Drawing.Imaging.ImageFormat.Gif;
                            }
                            else if (imf.Equals("bmp")) {
                                imfmt = System.Drawing.Imaging.ImageFormat.Bmp;
                            }
                            if (imfmt == null)
                                return null;
                            // save the bitmap to the stream
                            bitmap.Save(imageStream, imfmt);

                            // return the stream bytes;
                            return imageStream.ToArray();
                        }
                    }
                }
            }
        }
    }
    
}
