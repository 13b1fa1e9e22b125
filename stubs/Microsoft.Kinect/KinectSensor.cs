// A stand-in for the Kinect for Windows SDK 2.0 sensor: it replays the recording in the folder
// named by KINECT_RECORDING instead of reading a device.
using System;

namespace Microsoft.Kinect
{
    [Flags]
    public enum FrameSourceTypes
    {
        None = 0,
        Color = 1,
        Depth = 2,
        Infrared = 4
    }

    public sealed class KinectSensor
    {
        private static readonly KinectSensor defaultSensor = new KinectSensor();

        internal bool isOpen = false;

        private KinectSensor()
        {
        }

        public static KinectSensor GetDefault()
        {
            return defaultSensor;
        }

        public void Open()
        {
            isOpen = true;
        }

        public void Close()
        {
            isOpen = false;
        }

        /// <summary>
        /// With KINECT_RECORDING unset the reader raises no event, as with a sensor that is not
        /// plugged in.
        /// </summary>
        public MultiSourceFrameReader OpenMultiSourceFrameReader(FrameSourceTypes enabledFrameSourceTypes)
        {
            return new MultiSourceFrameReader(this, enabledFrameSourceTypes, Environment.GetEnvironmentVariable("KINECT_RECORDING"));
        }
    }
}
