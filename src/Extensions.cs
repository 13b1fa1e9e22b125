/*
 * Converts Kinect depth, color and infrared frames into Bgr32 bitmaps for display. The depth path
 * keeps three static buffers that are reused from frame to frame and reallocated only when the
 * frame size changes. It first draws either a grayscale depth picture or a black image, depending
 * on the static flags that the window toggles. It then passes the raw depth and that picture to
 * TouchDetection.Instance.analyzeDepthFrame and copies the result back before building the bitmap.
 * The color and infrared paths allocate fresh arrays on every call.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Kinect;

namespace KinectStreams
{
    public static class Extensions
    {
        /// <summary>
        /// When false, the depth image starts all black, so only what analyzeDepthFrame draws is
        /// visible.
        /// </summary>
        public static bool showVideo = false;
        /// <summary>
        /// Only read while showVideo is true.
        /// </summary>
        public static bool showCalibratedData = false;

        /// <summary>
        /// Raw depth values. This buffer is handed unchanged to analyzeDepthFrame even when
        /// calibrated data is shown.
        /// </summary>
        private static ushort[] pixelData = null;
        /// <summary>
        /// The copy that gets drawn, which calibrated data may overwrite.
        /// </summary>
        private static ushort[] pixelDataForVideo = null;
        /// <summary>
        /// Bgr32 output, 4 bytes per pixel. Each depth call overwrites the previous frame's
        /// contents.
        /// </summary>
        private static byte[] pixels = null;

        public static ImageSource ToBitmap(this DepthFrame frame)
        {
            int width = frame.FrameDescription.Width;
            int height = frame.FrameDescription.Height;
            PixelFormat format = PixelFormats.Bgr32;

            ushort minDepth = frame.DepthMinReliableDistance;
            ushort maxDepth = frame.DepthMaxReliableDistance;

            if (pixelData == null || !(pixelData.Count() == width * height))
            {
                pixelData = new ushort[width * height];
            }
            frame.CopyFrameDataToArray(pixelData);

            // Bgr32 has 32 bits per pixel, so the buffer holds width * height * 4 bytes.
            if (pixels == null || !(pixels.Count() == width * height * format.BitsPerPixel / 8))
            {
                pixels = new byte[width * height * format.BitsPerPixel / 8];
            }

            int colorPixelIndex = 0;
            // Maps the reliable range to 0..255 by integer division; with a maximum of 4500 the
            // divider is 18, so 4500 gives 250.
            int divider = maxDepth / 256 + 1;

            if (showVideo)
            {
                // A separate copy lets calibrated data replace what is drawn without touching
                // pixelData.
                if (pixelDataForVideo == null || !(pixelDataForVideo.Count() == pixelData.Length))
                {
                    pixelDataForVideo = new ushort[pixelData.Length];
                }
                pixelData.CopyTo(pixelDataForVideo, 0);

                if (showCalibratedData)
                {
                    ushort[] calibratedData = TouchDetection.Instance.getCalibratedFrameData();
                    if (calibratedData != null)
                    {
                        // CopyTo needs calibratedData to be no longer than pixelDataForVideo. A
                        // shorter array replaces only the leading pixels.
                        calibratedData.CopyTo(pixelDataForVideo, 0);
                    }
                }

                for (int i = 0; i<pixelDataForVideo.Length; i++)
                {
                    ushort depth = pixelDataForVideo[i];
                    // Depths outside the reliable range turn black. For example, 900 with a
                    // divider of 18 gives intensity 50.
                    byte intensity = (byte)((depth >= minDepth && depth <= maxDepth) ? (depth / divider) : 0);

                    pixels[colorPixelIndex++] = intensity;
                    pixels[colorPixelIndex++] = intensity;
                    pixels[colorPixelIndex++] = intensity;
                    // The fourth Bgr32 byte is unused by the format.
                    pixels[colorPixelIndex++] = 255;
                }
            }
            else
            {
                // Needed because pixels is reused; without this, the previous frame's picture
                // would remain under the overlay.
                Array.Clear(pixels, 0, pixels.Length);
            }

            // The array returned here is copied over pixels, so it must not be longer than pixels.
            TouchDetection.Instance.analyzeDepthFrame(pixelData, pixels).CopyTo(pixels, 0);

            // Stride is the number of bytes per row: width * 4.
            int stride = width * format.BitsPerPixel / 8;
            return BitmapSource.Create(width, height, 96, 96, format, null, pixels, stride);
        }

        public static ImageSource ToBitmap(this ColorFrame frame)
        {
            int width = frame.FrameDescription.Width;
            int height = frame.FrameDescription.Height;
            PixelFormat format = PixelFormats.Bgr32;

            // (BitsPerPixel + 7) / 8 rounds up to whole bytes per pixel, which is 4 for Bgr32.
            byte[] pixels = new byte[width * height * ((format.BitsPerPixel + 7) / 8)];

            // Raw Bgra data can be copied directly. Any other raw format is converted to Bgra, and
            // its alpha byte lands in the slot that Bgr32 ignores.
            if (frame.RawColorImageFormat == Microsoft.Kinect.ColorImageFormat.Bgra)
            {
                frame.CopyRawFrameDataToArray(pixels);
            }
            else
            {
                frame.CopyConvertedFrameDataToArray(pixels, Microsoft.Kinect.ColorImageFormat.Bgra);
            }

            int stride = width * format.BitsPerPixel / 8;

            return BitmapSource.Create(width, height, 96, 96, format, null, pixels, stride);
        }

        public static ImageSource ToBitmap(this InfraredFrame frame)
        {
            int width = frame.FrameDescription.Width;
            int height = frame.FrameDescription.Height;
            PixelFormat format = PixelFormats.Bgr32;

            ushort[] infraredData = new ushort[width * height];
            byte[] pixels = new byte[width * height * (format.BitsPerPixel + 7) / 8];

            frame.CopyFrameDataToArray(infraredData);

            int colorPixelIndex = 0;

            for (int i = 0; i < infraredData.Length; ++i)
            {
                ushort ir = infraredData[i];
                // Keeps the top 9 of 16 bits, so values from 32768 up show at full intensity.
                byte intensity = (byte)Math.Min(ir >> 7, 255);

                pixels[colorPixelIndex++] = intensity; // Blue
                pixels[colorPixelIndex++] = intensity; // Green   
                // Divides by 0.4 to tint the image red; intensities above 102 stay at 255.
                pixels[colorPixelIndex++] = (byte)Math.Min(intensity / 0.4, 255); // Red

                // Skips the unused fourth byte, which stays zero from allocation.
                ++colorPixelIndex;
            }

            int stride = width * format.BitsPerPixel / 8;

            return BitmapSource.Create(width, height, 96, 96, format, null, pixels, stride);
        }
    }
}
