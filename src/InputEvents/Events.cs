using System.Collections.Generic;
using System.Windows;

namespace InputEvents
{
    /// <summary>
    /// Keeps the active touches that TouchDetection begins, moves and ends, and hands each step on
    /// to the receiver. Everything runs on the thread that delivers the Kinect frames.
    /// </summary>
    public static class Events
    {
        private static Dictionary<uint, Point> activeTouches = new Dictionary<uint, Point>();
        /// <summary>
        /// Active touches whose long press has been handed on already; a receiver takes one per
        /// touch.
        /// </summary>
        private static List<uint> longpressedTouches = new List<uint>();
        /// <summary>
        /// Never reset, so an id is never given twice.
        /// </summary>
        private static uint lastTouchId = 0;

        private static SimpleTouchReceiver receiver = null;
        /// <summary>
        /// Set with a new receiver, so the touches that count the users do not act on the wall
        /// before it is laid out.
        /// </summary>
        private static bool ignoreTouches = false;

        public static void initialize()
        {
            activeTouches.Clear();
            longpressedTouches.Clear();
        }

        public static void setSimpleTouchReceiver(SimpleTouchReceiver simpleTouchReceiver)
        {
            receiver = simpleTouchReceiver;
            ignoreTouches = true;
        }

        public static void removeSimpleTouchReceiver()
        {
            receiver = null;
        }

        public static void disableTouchesIgnore()
        {
            ignoreTouches = false;
        }

        public static uint beginTouch(int x, int y)
        {
            uint touchId = ++lastTouchId;
            Point location = new Point(x, y);
            activeTouches[touchId] = location;

            if (shouldHandOn())
            {
                receiver.touchHasBegun(touchId, location);
            }
            return touchId;
        }

        /// <summary>
        /// An unmoved finger comes with its old location, which is handed on all the same: the
        /// receiver tells a tap from a drag by it.
        /// </summary>
        public static void updateTouch(int x, int y, uint touchId)
        {
            Point location = new Point(x, y);
            activeTouches[touchId] = location;

            if (shouldHandOn())
            {
                receiver.touchMoved(touchId, location);
            }
        }

        public static void endTouch(uint touchId)
        {
            activeTouches.Remove(touchId);
            longpressedTouches.Remove(touchId);

            if (shouldHandOn())
            {
                receiver.touchHasEnded(touchId);
            }
        }

        /// <summary>
        /// Reported on every frame while a touch stays still; handed on once per touch, and not at
        /// all for a touch that has ended.
        /// </summary>
        public static void longpress(uint touchId)
        {
            if (!activeTouches.ContainsKey(touchId) || longpressedTouches.Contains(touchId))
            {
                return;
            }
            longpressedTouches.Add(touchId);

            if (shouldHandOn())
            {
                receiver.longpressOccured(touchId, activeTouches[touchId]);
            }
        }

        public static bool isAnyTouchActive()
        {
            return activeTouches.Count > 0;
        }

        public static uint closestTouchIdToCoordinates(int x, int y)
        {
            uint closestTouchId = 0;
            double closestDistance = double.MaxValue;

            foreach (KeyValuePair<uint, Point> touch in activeTouches)
            {
                double distance = (touch.Value - new Point(x, y)).Length;
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestTouchId = touch.Key;
                }
            }
            return closestTouchId;
        }

        public static Point locationOfTouch(uint touchId)
        {
            Point location = new Point();
            activeTouches.TryGetValue(touchId, out location);

            return location;
        }

        private static bool shouldHandOn()
        {
            return receiver != null && !ignoreTouches;
        }
    }
}
