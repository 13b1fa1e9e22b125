using System.Linq;
using System.Reflection;
using System.Windows;
using InputEvents;
using Xunit;

namespace KinectStreams.Tests
{
    public class TouchDetectionTests
    {
        private const int WIDTH = 512;
        private const int HEIGHT = 424;

        private readonly byte[] pixels = new byte[WIDTH * HEIGHT * 4];
        private readonly ushort[] wall = frame(0, 0);

        public TouchDetectionTests()
        {
            WpfStandIn.register();
            // Each test starts with a new detector, as the program does.
            typeof(TouchDetection).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// The empty wall, 3000 mm away, with a finger 6 pixels wide at each column, from row top
        /// down to row 160, at the given depth.
        /// </summary>
        private static ushort[] frame(int top, ushort depth, params int[] columns)
        {
            ushort[] data = Enumerable.Repeat((ushort)3000, WIDTH * HEIGHT).ToArray();
            foreach (int column in columns)
            {
                for (int row = top; row <= 160; row++)
                {
                    for (int x = column; x < column + 6; x++)
                    {
                        data[row * WIDTH + x] = depth;
                    }
                }
            }
            return data;
        }

        private void show(ushort[] depthFrame, int times)
        {
            for (int i = 0; i < times; i++)
            {
                TouchDetection.Instance.analyzeDepthFrame(depthFrame, pixels);
            }
        }

        /// <summary>
        /// Learns the empty wall, then marks its corners: the near ones at depth near, the far ones
        /// at depth far, the left ones at column 100 and the right ones at column 400. Each finger
        /// stays three frames and is then lifted.
        /// </summary>
        private void setUpWall(ushort near, ushort far, int farLeftTop = 130)
        {
            show(wall, 52);
            show(frame(130, near, 100), 3);
            show(wall, 12);
            show(frame(130, near, 400), 3);
            show(wall, 12);
            show(frame(farLeftTop, far, 100), 3);
            show(wall, 12);
            show(frame(130, far, 400), 3);
            show(wall, 12);
        }

        [Fact]
        public void fingersOnTheMarkedWallCountTheUsersAndBecomeTouches()
        {
            setUpWall(1000, 2000);
            EventsTests.RecordingReceiver receiver = new EventsTests.RecordingReceiver();
            TouchDetection.Instance.startWall(receiver);

            // Two people hold a finger on the wall, far apart, halfway between its near and far side.
            show(frame(130, 1500, 130, 350), 100);
            Assert.Equal(new[] { "users 2", "start" }, receiver.calls.Take(2));
            show(wall, 10);
            receiver.calls.Clear();

            // A finger in the middle of the wall, moved to the right, and lifted.
            show(frame(130, 1500, 250), 2);
            show(frame(130, 1500, 280), 2);
            show(wall, 10);
            string id = receiver.calls.First().Split(' ')[1];
            int x = (int)SystemParameters.PrimaryScreenWidth;
            int y = (int)SystemParameters.PrimaryScreenHeight;
            Assert.Equal(new[] { "begun " + id + " " + x / 2 + " " + y / 2, "moved " + id + " " + x * 6 / 10 + " " + y / 2, "ended " + id }, receiver.calls);
        }

        [Fact]
        public void aCornerFingerReachingTheTopOfThePictureIsMarked()
        {
            setUpWall(1000, 2000, farLeftTop: 0);
            show(frame(130, 1500, 250), 2);
            Assert.True(Events.isAnyTouchActive());
        }

        [Fact]
        public void aWallLessThanOneZoneDeepIsStillSetUp()
        {
            // The far corners are only 100 mm behind the near ones.
            setUpWall(1000, 1100);
            show(frame(130, 1050, 250), 2);
            Assert.True(Events.isAnyTouchActive());
        }
    }
}
