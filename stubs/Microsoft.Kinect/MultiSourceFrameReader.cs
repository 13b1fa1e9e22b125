// A stand-in for the Kinect for Windows SDK 2.0 frame reader: about 30 times a second it reads the
// next frame of each recorded stream and raises MultiSourceFrameArrived.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Kinect
{
    public sealed class MultiSourceFrameReader : IDisposable
    {
        private const int FRAME_INTERVAL = 33;

        private readonly KinectSensor sensor;
        /// <summary>
        /// The context of the thread that opened the reader, where the event is raised; null leaves
        /// it on the timer's thread.
        /// </summary>
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly Recording color;
        private readonly Recording depth;
        private readonly Recording infrared;
        private readonly object gate = new object();
        private Timer timer = null;
        private bool disposed = false;

        public event EventHandler<MultiSourceFrameArrivedEventArgs> MultiSourceFrameArrived;

        internal MultiSourceFrameReader(KinectSensor sensor, FrameSourceTypes frameSourceTypes, string recordingFolder)
        {
            this.sensor = sensor;
            if (recordingFolder == null)
            {
                return;
            }

            if (frameSourceTypes.HasFlag(FrameSourceTypes.Color))
            {
                color = new Recording(Path.Combine(recordingFolder, "color.raw"), ColorFrame.WIDTH * ColorFrame.HEIGHT * 4);
            }
            if (frameSourceTypes.HasFlag(FrameSourceTypes.Depth))
            {
                depth = new Recording(Path.Combine(recordingFolder, "depth.raw"), DepthFrame.WIDTH * DepthFrame.HEIGHT * 2);
            }
            if (frameSourceTypes.HasFlag(FrameSourceTypes.Infrared))
            {
                infrared = new Recording(Path.Combine(recordingFolder, "infrared.raw"), DepthFrame.WIDTH * DepthFrame.HEIGHT * 2);
            }
            timer = new Timer(readFrame, null, FRAME_INTERVAL, Timeout.Infinite);
        }

        /// <summary>
        /// The timer is armed again only once the frame has been handed on, so slow handlers do not
        /// pile frames up.
        /// </summary>
        private void readFrame(object state)
        {
            if (!sensor.isOpen)
            {
                armTimer();
                return;
            }

            // Each recording keeps its own frame counter, so files holding different numbers of
            // frames drift apart as they loop, whereas the SDK pairs the frames of one
            // multi-source frame by their time.
            byte[] colorData = color != null ? color.nextFrame() : null;
            byte[] depthData = depth != null ? depth.nextFrame() : null;
            byte[] infraredData = infrared != null ? infrared.nextFrame() : null;
            MultiSourceFrame frame = new MultiSourceFrame(
                colorData != null ? new ColorFrame(colorData) : null,
                depthData != null ? new DepthFrame(depthData) : null,
                infraredData != null ? new InfraredFrame(infraredData) : null);

            if (context != null)
            {
                context.Post(_ => handOn(frame), null);
            }
            else
            {
                handOn(frame);
            }
        }

        private void handOn(MultiSourceFrame frame)
        {
            EventHandler<MultiSourceFrameArrivedEventArgs> handler = MultiSourceFrameArrived;
            if (handler != null && !disposed && sensor.isOpen)
            {
                handler(this, new MultiSourceFrameArrivedEventArgs(frame));
            }
            armTimer();
        }

        private void armTimer()
        {
            lock (gate)
            {
                if (!disposed)
                {
                    timer.Change(FRAME_INTERVAL, Timeout.Infinite);
                }
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                disposed = true;
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }

        /// <summary>
        /// One stream's file of consecutive frames, read round from the first after the last.
        /// </summary>
        private class Recording
        {
            private readonly string path;
            private readonly int frameSize;
            private long nextIndex = 0;

            public Recording(string path, int frameSize)
            {
                this.path = path;
                this.frameSize = frameSize;
            }

            /// <summary>
            /// Null when the file is absent or holds no whole frame.
            /// </summary>
            public byte[] nextFrame()
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                using (FileStream stream = File.OpenRead(path))
                {
                    long frames = stream.Length / frameSize;
                    if (frames == 0)
                    {
                        return null;
                    }
                    stream.Position = (nextIndex++ % frames) * frameSize;

                    byte[] data = new byte[frameSize];
                    int read = 0;
                    while (read < frameSize)
                    {
                        read += stream.Read(data, read, frameSize - read);
                    }
                    return data;
                }
            }
        }
    }

    public sealed class MultiSourceFrameArrivedEventArgs : EventArgs
    {
        internal MultiSourceFrameArrivedEventArgs(MultiSourceFrame frame)
        {
            FrameReference = new FrameReference<MultiSourceFrame>(frame);
        }

        public FrameReference<MultiSourceFrame> FrameReference { get; private set; }
    }

    /// <summary>
    /// AcquireFrame gives null for a stream that the recording does not hold.
    /// </summary>
    public sealed class FrameReference<T> where T : class
    {
        private readonly T frame;

        internal FrameReference(T frame)
        {
            this.frame = frame;
        }

        public T AcquireFrame()
        {
            // Gives the same frame on every call, and the frame never expires, while the SDK gives
            // null once a frame is too old to acquire.
            return frame;
        }
    }

    /// <summary>
    /// Offers only color, depth and infrared references here, while the SDK's multi-source frame
    /// also references body, body index and long-exposure infrared frames.
    /// </summary>
    public sealed class MultiSourceFrame
    {
        internal MultiSourceFrame(ColorFrame color, DepthFrame depth, InfraredFrame infrared)
        {
            ColorFrameReference = new FrameReference<ColorFrame>(color);
            DepthFrameReference = new FrameReference<DepthFrame>(depth);
            InfraredFrameReference = new FrameReference<InfraredFrame>(infrared);
        }

        public FrameReference<ColorFrame> ColorFrameReference { get; private set; }
        public FrameReference<DepthFrame> DepthFrameReference { get; private set; }
        public FrameReference<InfraredFrame> InfraredFrameReference { get; private set; }
    }
}
