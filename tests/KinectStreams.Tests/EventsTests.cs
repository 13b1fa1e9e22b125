/*
 * Exercises the static Events hub through a receiver that records each call it gets as one string.
 * Touches made before disableTouchesIgnore reach no receiver, and after it a touch's steps arrive
 * in the order they happen. Each test calls Events.initialize first, because the state is static
 * and the other test classes share it. The second test checks that active touches can be looked up
 * by nearest position and by id, and that ending a touch removes it from both.
 */
using System.Collections.Generic;
using System.Windows;
using InputEvents;
using Xunit;

namespace KinectStreams.Tests
{
    public class EventsTests
    {
        /// <summary>
        /// Records what it is handed; like the wall window, it lifts the ignore when it starts.
        /// </summary>
        internal class RecordingReceiver : SimpleTouchReceiver
        {
            /// <summary>
            /// The calls are kept in arrival order, so that Assert.Equal can compare them with an
            /// expected sequence.
            /// </summary>
            public List<string> calls = new List<string>();

            public void touchHasBegun(uint touchId, Point location) { calls.Add("begun " + touchId + " " + location.X + " " + location.Y); }
            public void touchMoved(uint touchId, Point location) { calls.Add("moved " + touchId + " " + location.X + " " + location.Y); }
            public void touchHasEnded(uint touchId) { calls.Add("ended " + touchId); }
            public void longpressOccured(uint touchId, Point location) { calls.Add("longpress " + touchId + " " + location.X + " " + location.Y); }
            public void setNumberOfUsers(uint numOfUsers) { calls.Add("users " + numOfUsers); }
            public void start() { calls.Add("start"); Events.disableTouchesIgnore(); }
        }

        [Fact]
        public void receiverGetsEachStepOnlyAfterTheIgnoreIsLifted()
        {
            Events.initialize();
            RecordingReceiver receiver = new RecordingReceiver();
            Events.setSimpleTouchReceiver(receiver);

            // The touches that count the users.
            uint countingTouch = Events.beginTouch(10, 20);
            // None of these three calls reach the receiver, because the ignore is still on.
            Events.updateTouch(30, 40, countingTouch);
            Events.endTouch(countingTouch);
            Assert.Empty(receiver.calls);

            Events.disableTouchesIgnore();
            uint touchId = Events.beginTouch(100, 200);
            // A new touch gets a different id from the one used before the ignore was lifted.
            Assert.NotEqual(countingTouch, touchId);
            Events.updateTouch(100, 200, touchId);
            Events.updateTouch(150, 260, touchId);
            Events.longpress(touchId);
            // Only one longpress is expected per touch, so this repeat must not add a second
            // entry.
            Events.longpress(touchId);
            Events.endTouch(touchId);
            // A longpress on a touch that has already ended adds nothing.
            Events.longpress(touchId);

            string id = touchId.ToString();
            // The longpress reports the touch's last updated position, 150 260, and not the point
            // where the touch began.
            Assert.Equal(new[] { "begun " + id + " 100 200", "moved " + id + " 100 200", "moved " + id + " 150 260", "longpress " + id + " 150 260", "ended " + id }, receiver.calls);

            Events.removeSimpleTouchReceiver();
            uint laterTouch = Events.beginTouch(5, 5);
            Events.endTouch(laterTouch);
            // Once the receiver is removed, touches still work but the count stays at five.
            Assert.Equal(5, receiver.calls.Count);
        }

        [Fact]
        public void closestTouchAndLocationsFollowTheActiveTouches()
        {
            Events.initialize();
            Events.removeSimpleTouchReceiver();
            Assert.False(Events.isAnyTouchActive());

            uint left = Events.beginTouch(100, 500);
            uint right = Events.beginTouch(1500, 500);
            Assert.True(Events.isAnyTouchActive());
            // From (1200, 900), the right touch is 500 away (300 across and 400 down), while the
            // left one is about 1170 away.
            Assert.Equal(right, Events.closestTouchIdToCoordinates(1200, 900));
            // From (300, 100), the left touch is about 447 away and the right one about 1265.
            Assert.Equal(left, Events.closestTouchIdToCoordinates(300, 100));
            Assert.Equal(new Point(1500, 500), Events.locationOfTouch(right));

            Events.endTouch(right);
            // With the right touch ended, the left touch is the only candidate even though it is
            // farther away.
            Assert.Equal(left, Events.closestTouchIdToCoordinates(1200, 900));
            Events.endTouch(left);
            Assert.False(Events.isAnyTouchActive());
        }
    }
}
