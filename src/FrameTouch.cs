using System.Collections.Generic;

namespace KinectStreams
{
    /// <summary>
    /// One run of touched pixels found in one sensor row of one depth frame.
    /// </summary>
    class FrameTouch
    {
        public List<int> touchIndexes;
        public int averageDepth;
        public int row;
    }
}
