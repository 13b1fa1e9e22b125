/*
 * Groups three integers, a row, an x position in pixels and a y depth, into a mutable value type.
 */
using Microsoft.Kinect;

namespace KinectStreams
{
    public struct CornerPoint
    {
        public CornerPoint(int row, int xPixels, int yDepth)
        {
            this.row = row;
            this.xPixels = xPixels;
            this.yDepth = yDepth;
        }

        public int row;
        public int xPixels;
        public int yDepth;
    }
}
