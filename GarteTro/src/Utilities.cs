using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interactivity;

namespace GarteTro
{
    /// <summary>
    /// Helpers for host names, window placement, text-box hints, screenshots and raw BGRA pixel
    /// buffers.
    /// </summary>
    static class Utilities
    {
        /**
         * Removes any trailing ip text next to a Hostname if any exists
         * 
         * @param hostname the full hostname text of the projectors. It may contain
         *          unnecessary IP addresses attached if it is already a discovered node.
         * @return the Hostname text will only the pure hostname
         */
        public static string CleanHostname(this string hostname)
        {
            // Only the text before the first " #" is kept, so "Proj1 #2" becomes "Proj1". A null
            // hostname throws.
            if (hostname.Contains(" #"))
            {
                int endIndex = hostname.IndexOf(" #");
                return hostname.Substring(0, endIndex);
            }
            else
            {
                return hostname;
            }
        }

        /**
         * Removes any trailing ip text next to a Hostname if any exists,
         * they are check for string equality
         * 
         * @param left one hostname for comparisson
         * @param right second hostname for comparisson
         * @return
         */
        public static bool CleanHostnamesMatch(this string left, string right)
        {
            // ToLower uses the current culture, so the match ignores case under that culture's
            // rules. Both arguments must be non-null.
            string leftCap = CleanHostname(left).ToLower();
            string rightCap = CleanHostname(right).ToLower();
            return leftCap.Equals(rightCap);
        }

        /// <summary>
        /// This method returns a Rect centered in the primary monitor work area
        /// based on the inputs.
        /// </summary>
        /// <param name="inputWidth"></param>
        /// <param name="inputHeight"></param>
        /// <returns>A WPF Rect in DIUs</returns>
        public static Rect CenterRectInWorkArea(double inputWidth, double inputHeight)
        {
            // The work area's Left and Top are added, so a taskbar at the left or top does not
            // shift the result toward it.
            double workAreaWidth = SystemParameters.WorkArea.Width;
            double workAreaHeight = SystemParameters.WorkArea.Height;

            // A 1920-wide work area at 0 and an 800-wide input give 560. An input larger than the
            // work area gives a position before its edge.
            double posx = SystemParameters.WorkArea.Left + (workAreaWidth - inputWidth) / 2.0;
            double posy = SystemParameters.WorkArea.Top + (workAreaHeight - inputHeight) / 2.0;
            return new Rect(posx, posy, inputWidth, inputHeight);
        }

        /// <summary>
        /// This method returns true if the passed in text box has a hint
        /// </summary>
        /// <param name="textBox"></param>
        /// <returns></returns>
        public static bool IsHintText(TextBox textBox)
        {
            // Only the first HintTextBehavior decides the result. The type must match exactly, so
            // subclasses are not counted.
            BehaviorCollection behaviors = Interaction.GetBehaviors(textBox);
            if ((behaviors != null) && (behaviors.Count > 0))
            {
                foreach (var item in behaviors)
                {
                    if (item.GetType() == typeof(Behaviors.HintTextBehavior))
                    {
                        return ((Behaviors.HintTextBehavior)item).IsActive;
                    }
                }
            }

            return false;
        }

        public static BitmapSource CaptureScreen(FrameworkElement target, double dpiX = 96, double dpiY = 96)
        {
            if (target == null) return null;

            // This replaces any LayoutTransform on the target and forces layout, so the bounds
            // below are current.
            target.LayoutTransform = new ScaleTransform(1, 1);
            target.UpdateLayout();
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            // Pixel size scales with DPI: 200 DIU at 192 dpi gives 400 px. The cast truncates
            // fractions.
            var renderTarget = new RenderTargetBitmap((Int32)(bounds.Width * dpiX / 96.0),
                                                      (Int32)(bounds.Height * dpiY / 96.0),
                                                      dpiX,
                                                      dpiY,
                                                      PixelFormats.Pbgra32);

            VisualBrush sourceBrush = new VisualBrush(target);

            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.PushTransform(new ScaleTransform(1, 1));
                // A white backdrop is drawn first, so transparent areas of the target come out
                // white.
                drawingContext.DrawRectangle(Brushes.White, null, new Rect(new Point(), bounds.Size));
                drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(), bounds.Size));
            }
            renderTarget.Render(drawingVisual);
            return renderTarget;
        }

        #region DPX Image Utilities

        /// <summary>
        /// This method loads the default image and returns the image data as a
        /// byte array
        /// </summary>
        /// <param name="imageWidth"></param>
        /// <param name="imageHeight"></param>
        /// <param name="bitsPerPixel"></param>
        /// <returns></returns>
        public static byte[] UtilityLoadDefaultImage(
                       int imageWidth, int imageHeight, int bitsPerPixel)
        {
            byte[] imageData = null;

            // Every colour channel is set to 0xC0, giving a uniform grey with full alpha.
            int imageDataFillColor = 0xC0;
            int alphaFillColor = 0xFF;

            int imageRedFillColor = imageDataFillColor;
            int imageGreenFillColor = imageDataFillColor;
            int imageBlueFillColor = imageDataFillColor;

            // Any zero dimension returns null instead of a buffer.
            if ((imageWidth != 0) && (imageHeight != 0) && (bitsPerPixel != 0))
            {
                // Each pixel writes four bytes at an offset of bitsPerPixel / 8, so callers pass
                // 32. For example, 4x2 pixels at 32 bits per pixel gives 32 bytes.
                imageData = new byte[(imageWidth * imageHeight * bitsPerPixel) / 8 ];

                for (int dataRow = 0; dataRow < imageHeight; dataRow++)
                {
                    for (int dataColumn = 0; dataColumn < imageWidth; dataColumn++)
                    {
                        // Row-major with no row padding. Column 3, row 1, width 4 at 32 bits per
                        // pixel gives (3 + 4) * 4 = 28.
                        int indexIntoImageData = 
                                 ((dataColumn) +
                                  (dataRow * imageWidth)) * bitsPerPixel / 8;

                        // Note: This is in BGRA byte order
                        imageData[indexIntoImageData] =
                                                  (byte)imageBlueFillColor;
                        imageData[indexIntoImageData + 1] =
                                                  (byte)imageGreenFillColor;
                        imageData[indexIntoImageData + 2] =
                                                  (byte)imageRedFillColor;
                        imageData[indexIntoImageData + 3] =
                                                  (byte)alphaFillColor;
                    
                    }
                }
            }

            return imageData;
        }

        /// <summary>
        /// This method draws the raw data into the desired image
        /// </summary>
        /// <param name="desiredImageWidth"></param>
        /// <param name="desiredImageHeight"></param>
        /// <param name="bitsPerPixel"></param>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static byte[] UtilityLoadImageFromRawData(
                       int desiredImageWidth, int desiredImageHeight,
                       int bitsPerPixel, byte[] rawData)
        {
            byte[] imageData = null;
            int rawDataIndex = 0;

            int alphaFillColor = 0xFF;

            if ((desiredImageWidth != 0) && 
                (desiredImageHeight != 0) && 
                (bitsPerPixel != 0))
            {
                // Any zero dimension skips this block and returns null.
                imageData = new byte[
                        (desiredImageWidth * desiredImageHeight * bitsPerPixel) / 8];

                for (int dataRow = 0; dataRow < desiredImageHeight; dataRow++)
                {
                    for (int dataColumn = 0; dataColumn < desiredImageWidth; dataColumn++)
                    {
                        int indexIntoImageData =
                                 ((dataColumn) +
                                  (dataRow * desiredImageWidth)) * bitsPerPixel / 8;

                        // rawData is read as packed RGB, three bytes per pixel, row-major with no
                        // padding. It must hold at least width * height * 3 bytes, or indexing
                        // throws.
                        byte imageColorRED = rawData[rawDataIndex++];
                        byte imageColorGREEN = rawData[rawDataIndex++];
                        byte imageColorBLUE = rawData[rawDataIndex++];

                        // Note: This is in BGRA byte order
                        imageData[indexIntoImageData] = imageColorBLUE;
                        imageData[indexIntoImageData + 1] = imageColorGREEN;
                        imageData[indexIntoImageData + 2] = imageColorRED;
                        // The source has no alpha channel, so every pixel is made fully opaque.
                        imageData[indexIntoImageData + 3] = (byte) alphaFillColor;

                    }
                }
            }

            return imageData;
        }

        #endregion

        private static byte[] mTestBlock = new Byte[640000];
    }
}
