// A stand-in for the Kinect for Windows SDK 2.0 frames: each holds one frame read from a recording.
using System;

namespace Microsoft.Kinect
{
    public enum ColorImageFormat
    {
        Bgra
    }

    public sealed class FrameDescription
    {
        internal FrameDescription(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public sealed class ColorFrame : IDisposable
    {
        internal const int WIDTH = 1920;
        internal const int HEIGHT = 1080;

        private readonly byte[] data;

        internal ColorFrame(byte[] data)
        {
            this.data = data;
        }

        public FrameDescription FrameDescription { get { return new FrameDescription(WIDTH, HEIGHT); } }

        /// <summary>
        /// Always reports Bgra in this stub, while the SDK reports the sensor's raw color format,
        /// which for the Kinect v2 is Yuy2.
        /// </summary>
        public ColorImageFormat RawColorImageFormat { get { return ColorImageFormat.Bgra; } }

        public void CopyRawFrameDataToArray(byte[] frameData)
        {
            Array.Copy(data, frameData, Math.Min(data.Length, frameData.Length));
        }

        /// <summary>
        /// The recording is Bgra already, so the one conversion there is copies.
        /// </summary>
        public void CopyConvertedFrameDataToArray(byte[] frameData, ColorImageFormat colorFormat)
        {
            // The colorFormat argument is ignored here, whereas the SDK converts the frame to
            // whichever format is asked for.
            CopyRawFrameDataToArray(frameData);
        }

        /// <summary>
        /// Frees nothing in this stub, while disposing an SDK frame gives its buffer back to the
        /// sensor.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Millimetres, 16 bits a pixel, little-endian in the recording.
    /// </summary>
    public sealed class DepthFrame : IDisposable
    {
        internal const int WIDTH = 512;
        internal const int HEIGHT = 424;

        private readonly byte[] data;

        internal DepthFrame(byte[] data)
        {
            this.data = data;
        }

        public FrameDescription FrameDescription { get { return new FrameDescription(WIDTH, HEIGHT); } }

        public ushort DepthMinReliableDistance { get { return 500; } }
        public ushort DepthMaxReliableDistance { get { return 4500; } }

        public void CopyFrameDataToArray(ushort[] frameData)
        {
            Buffer.BlockCopy(data, 0, frameData, 0, Math.Min(data.Length, frameData.Length * 2));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The same size and form as a depth frame.
    /// </summary>
    public sealed class InfraredFrame : IDisposable
    {
        private readonly byte[] data;

        internal InfraredFrame(byte[] data)
        {
            this.data = data;
        }

        public FrameDescription FrameDescription { get { return new FrameDescription(DepthFrame.WIDTH, DepthFrame.HEIGHT); } }

        public void CopyFrameDataToArray(ushort[] frameData)
        {
            Buffer.BlockCopy(data, 0, frameData, 0, Math.Min(data.Length, frameData.Length * 2));
        }

        public void Dispose()
        {
        }
    }
}
