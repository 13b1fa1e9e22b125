/*
 * Window that splits its canvas into one column per user above a retweet strip, and lets touches
 * or the mouse drag tweet cells between them. Touch callbacks track each touch's last position,
 * whether it moved and which cell it carries, while the mouse handlers keep one carried cell and
 * one last position in fields. A touch that ends unmoved is a tap and opens the cell under it. A
 * released cell goes into the column under its last position, or is retweeted over the strip.
 */
using InputEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace KinectStreams
{
    public partial class MainWindowCanvas : Window, SimpleTouchReceiver
    {
        /// <summary>
        /// Number of columns to build when the window loads; it stays 0, giving no columns, unless
        /// setNumberOfUsers runs first.
        /// </summary>
        private uint numOfUsers = 0;
        /// <summary>
        /// Columns in creation order, so each column's index here equals the identifier it was
        /// given; drops find the owning column by using a cell's userId as an index.
        /// </summary>
        private List<UserDesktop> desktops = new List<UserDesktop>();
        private RetweetZone retweetZone = null;
        /// <summary>
        /// Cell and position used only by the mouse handlers; the touch methods shadow both names
        /// with locals.
        /// </summary>
        private TweetCell activeCell = null;
        private Point previousPoint = new Point();

        /// <summary>
        /// Touch state keyed by touch id: the cell carried after a long press, the last position,
        /// and the ids that moved. An id can appear in movedTouches more than once, so removal uses
        /// RemoveAll.
        /// </summary>
        private Dictionary<uint, TweetCell> activeCells = new Dictionary<uint, TweetCell>();
        private Dictionary<uint, Point> activeTouches = new Dictionary<uint, Point>();
        private List<uint> movedTouches = new List<uint>();

        public MainWindowCanvas()
        {
            InitializeComponent();

            WindowState = WindowState.Maximized;
            WindowStyle = WindowStyle.None;

            mainCanvas.Background = new SolidColorBrush(Color.FromArgb(255, 128, 203, 196));

            // Column sizes come from ActualWidth and ActualHeight, which are set only after
            // layout, so the columns are built in Loaded rather than in the constructor.
            Loaded += Window_Loaded;
            Closed += MainWindowCanvas_Closed;

            mainCanvas.MouseMove += mouse_Move;
            mainCanvas.MouseDown += mouse_Down;
            mainCanvas.MouseUp += mouse_Up;
        }

        private void MainWindowCanvas_Closed(object sender, EventArgs e)
        {
            Events.removeSimpleTouchReceiver();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Twitter.initialize(desktops.Count);
            prepareCanvasForUsers(numOfUsers);
            Events.disableTouchesIgnore();
        }

        /// <summary>
        /// Appends equal-width columns over the top 88% of the canvas, then a full-width strip over
        /// the bottom 12%. Example: a 1920 by 1080 canvas with 3 users gives columns 640 wide at
        /// left 0, 640 and 1280, and a strip 129.6 high at top 950.4. Earlier columns and strips
        /// stay, and the identifiers continue from the current count.
        /// </summary>
        private void prepareCanvasForUsers(uint numOfUsers)
        {
            // Six colours, used in turn when there are more than six users.
            var colors = new[] { new SolidColorBrush(Color.FromArgb(255, 128, 222, 234)), new SolidColorBrush(Color.FromArgb(255, 128, 203, 196)), new SolidColorBrush(Color.FromArgb(255, 165, 214, 167)), Brushes.Yellow, Brushes.Brown, Brushes.Orange };

            for (var i = 0; i < numOfUsers; i++)
            {
                UserDesktop desktop = new UserDesktop(colors[i % colors.Length]);

                desktop.Width = mainCanvas.ActualWidth / numOfUsers;
                desktop.Height = mainCanvas.ActualHeight * 0.88;
                desktop.setIdentifier(desktops.Count);
                Canvas.SetLeft(desktop, i * (mainCanvas.ActualWidth / numOfUsers));
                Canvas.SetTop(desktop, 0);
                mainCanvas.Children.Add(desktop);
                desktops.Add(desktop);
            }


            // last retweet zone


            RetweetZone zone = new RetweetZone();
            zone.Width = mainCanvas.ActualWidth;
            zone.Height = mainCanvas.ActualHeight * 0.12;
            Canvas.SetLeft(zone, 0);
            Canvas.SetTop(zone, mainCanvas.ActualHeight - zone.Height);
            mainCanvas.Children.Add(zone);
            retweetZone = zone;
        }

        /// <summary>
        /// Only records the start position; nothing is picked up until a long press.
        /// </summary>
        public void touchHasBegun(uint touchId, Point location)
        {
            activeTouches[touchId] = location;
        }

        /// <summary>
        /// A long press over a cell lifts it onto the main canvas with a black border and ties it
        /// to this id; Dictionary.Add throws if the id already carries a cell. The id is marked as
        /// moved either way, so its end is never read as a tap.
        /// </summary>
        public void longpressOccured(uint touchId, Point location)
        {
            UserDesktop desktop = findCorrespondingDesktop(location);

            if (desktop != null)
            {
                TweetCell cell = desktop.tweetCellAtLocation(location);

                if (cell != null)
                {
                    desktop.moveTweetCellToParent(cell);
                    cell.BorderBrush = Brushes.Black;
                    cell.BorderThickness = new Thickness(3);
                    mainCanvas.Children.Add(cell);
                    activeCells.Add(touchId, cell);

                    activeTouches[touchId] = location;
                }
            }

            movedTouches.Add(touchId);
        }

        /// <summary>
        /// Moves the carried cell by the change since the last position, or else scrolls the column
        /// when both points lie in it. An unknown id reads as (0,0). Example: top 100, last Y 300,
        /// new Y 320 gives top 120; with no cell, moving up from 320 to 300 adds 20 to the offset.
        /// </summary>
        public void touchMoved(uint touchId, Point location)
        {
            Point previousPoint = new Point();
            activeTouches.TryGetValue(touchId, out previousPoint);

            TweetCell activeCell = null;
            activeCells.TryGetValue(touchId, out activeCell);

            if (activeCell != null)
            {
                double newTop = Canvas.GetTop(activeCell) + (location.Y - previousPoint.Y);
                double newLeft = Canvas.GetLeft(activeCell) + (location.X - previousPoint.X);

                // Left and top are clamped at 0; the right and bottom edges are not limited.
                newLeft = newLeft > 0 ? newLeft : 0;
                newTop = newTop > 0 ? newTop : 0;

                Canvas.SetTop(activeCell, newTop);
                Canvas.SetLeft(activeCell, newLeft);
            }
            else
            {
                UserDesktop currentDesktop = findCorrespondingDesktop(location);
                UserDesktop previousDesktop = findCorrespondingDesktop(previousPoint);

                if (currentDesktop != null && previousDesktop != null && currentDesktop == previousDesktop)
                    currentDesktop.ScrollToVerticalOffset(currentDesktop.ContentVerticalOffset + (previousPoint.Y - location.Y));
            }

            // Only a real change of position marks the touch as moved, so repeated reports of the
            // same point keep it a tap.
            if (previousPoint.X != location.X || previousPoint.Y != location.Y)
                movedTouches.Add(touchId);

            activeTouches[touchId] = location;
        }

        /// <summary>
        /// The end event has no position, so the last one recorded for the id is used. A moved
        /// touch that carries a cell drops it into the column there, or retweets it over the strip
        /// and shows a notice in the owner's column, or only logs.
        /// </summary>
        public void touchHasEnded(uint touchId)
        {
            if (!movedTouches.Contains(touchId))
            {
                Point previousPoint = new Point();
                activeTouches.TryGetValue(touchId, out previousPoint);

                UserDesktop desktop = findCorrespondingDesktop(previousPoint);

                if (desktop != null)
                {
                    TweetCell activeCell = desktop.tweetCellAtLocation(previousPoint);
                    desktop.showDetailForCell(activeCell);
                }
            }
            else
            {
                Point previousPoint = new Point();
                activeTouches.TryGetValue(touchId, out previousPoint);

                TweetCell activeCell = null;
                activeCells.TryGetValue(touchId, out activeCell);

                if (activeCell != null)
                {
                    mainCanvas.Children.Remove(activeCell);

                    UserDesktop desktop = findCorrespondingDesktop(previousPoint);

                    if (desktop != null)
                    {
                        activeCell.BorderThickness = new Thickness(0);
                        desktop.addTweetCell(activeCell);
                    }
                    else
                    {
                        // Columns are checked first, so a point on the edge at 88% height lands in
                        // a column and not in the strip. In the retweet and log branches the cell
                        // is not put back on any canvas.
                        if (shouldRetweet(previousPoint))
                        {
                            retweetZone.retweet(activeCell);

                            UserDesktop ownerDesktop = desktops.ElementAt(activeCell.userId);
                            ownerDesktop.showRetweetedInfo();
                        }
                        else
                        {
                            Console.WriteLine("Drop somewhere else, not in desktop");
                        }
                    }

                    activeCells.Remove(touchId);
                }
            }

            activeTouches.Remove(touchId);
            movedTouches.RemoveAll(id => id == touchId);

        }

        public void start()
        {
            this.Show();
        }

        public void setNumberOfUsers(uint numOfUsers)
        {
            this.numOfUsers = numOfUsers;
        }

        private Point getActiveTouch(uint touchId)
        {
            Point point = new Point();
            activeTouches.TryGetValue(touchId, out point);

            return point;
        }

        /// <summary>
        /// Returns the first column in list order whose bounds contain the point, edges included,
        /// or null; a point on the border between two columns goes to the earlier one.
        /// </summary>
        private UserDesktop findCorrespondingDesktop(Point point)
        {
            UserDesktop desktop = null;

            foreach (UserDesktop desk in desktops)
            {
                if (point.Y >= Canvas.GetTop(desk) && point.Y <= Canvas.GetTop(desk) + desk.ActualHeight && point.X >= Canvas.GetLeft(desk) && point.X <= Canvas.GetLeft(desk) + desk.ActualWidth)
                {
                    desktop = desk;
                    break;
                }
            }

            return desktop;
        }

        private Boolean shouldRetweet(Point point)
        {
            Boolean shouldRetweet = false;

            if (point.Y >= Canvas.GetTop(retweetZone) && point.Y <= Canvas.GetTop(retweetZone) + retweetZone.ActualHeight && point.X >= Canvas.GetLeft(retweetZone) && point.X <= Canvas.GetLeft(retweetZone) + retweetZone.ActualWidth)
                shouldRetweet = true;

            return shouldRetweet;
        }
        /// <summary>
        /// Convert.ToInt16 rounds to a whole pixel (100.6 becomes 101) and throws outside the Int16
        /// range. previousPoint is updated on every move, so mouse_Down and mouse_Up act on the
        /// last move's position.
        /// </summary>
        void mouse_Move(object sender, System.Windows.Input.MouseEventArgs e)
        {
            int new_x = System.Convert.ToInt16(System.Windows.Input.Mouse.GetPosition(mainCanvas).X);
            int new_y = System.Convert.ToInt16(System.Windows.Input.Mouse.GetPosition(mainCanvas).Y);

            if (activeCell != null)
            {
                double newTop = Canvas.GetTop(activeCell) + (new_y - previousPoint.Y);
                double newLeft = Canvas.GetLeft(activeCell) + (new_x - previousPoint.X);

                newLeft = newLeft > 0 ? newLeft : 0;
                newTop = newTop > 0 ? newTop : 0;

                Canvas.SetTop(activeCell, newTop);
                Canvas.SetLeft(activeCell, newLeft);
            }

            previousPoint.X = new_x;
            previousPoint.Y = new_y;
        }

        /// <summary>
        /// Lifts the cell under the pointer onto the main canvas with a highlight border, and a
        /// ZIndex equal to the child count draws it above the others. A click in a column but not
        /// on a cell asks the column at the last move position to show detail for whatever
        /// activeCell holds.
        /// </summary>
        public void mouse_Down(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UserDesktop desktop = findCorrespondingDesktop(getMouseLocation());

            if (desktop != null)
            {
                TweetCell tweetCell = desktop.tweetCellAtLocation(getMouseLocation());
                if (tweetCell != null)
                {
                    tweetCell.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 220, 231, 117));
                    tweetCell.BorderThickness = new Thickness(2);
                    Panel.SetZIndex(tweetCell, mainCanvas.Children.Count);

                    desktop.moveTweetCellToParent(tweetCell);

                    activeCell = tweetCell;

                    mainCanvas.Children.Add(tweetCell);
                } else
                {
                    UserDesktop previousDesktop = findCorrespondingDesktop(previousPoint);
                    previousDesktop.showDetailForCell(activeCell);
                }
            }
        }

        /// <summary>
        /// Same drop logic as touchHasEnded, using the last mouse move position, and clears
        /// activeCell in both branches.
        /// </summary>
        public void mouse_Up(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (activeCell != null)
            {
                mainCanvas.Children.Remove(activeCell);

                UserDesktop desktop = findCorrespondingDesktop(previousPoint);

                if (desktop != null)
                {
                    activeCell.BorderThickness = new Thickness(0);
                    desktop.addTweetCell(activeCell);
                    activeCell = null;
                }
                else
                {
                    if (shouldRetweet(previousPoint))
                    {
                        retweetZone.retweet(activeCell);

                        UserDesktop ownerDesktop = desktops.ElementAt(activeCell.userId);
                        ownerDesktop.showRetweetedInfo();
                    }
                    else
                    {
                        Console.WriteLine("Drop somewhere else, not in desktop");
                    }

                    activeCell = null;
                }
            }
        }

        private Point getMouseLocation()
        {
            return new Point(System.Windows.Input.Mouse.GetPosition(mainCanvas).X, System.Windows.Input.Mouse.GetPosition(mainCanvas).Y);
        }

        private void twitter_Click(object sender, RoutedEventArgs e)
        {
            Twitter.initialize(desktops.Count);
        }

        private void pinButton_Click(object sender, RoutedEventArgs e)
        {
            Twitter.authenticateUser(pinTextBox.Text);
        }

        /// <summary>
        /// Loads tweets into the first column only; ElementAt throws when no columns exist yet.
        /// </summary>
        private void loadTweetsButton_Click(object sender, RoutedEventArgs e)
        {
            UserDesktop desktop = desktops.ElementAt(0);
            desktop.loadTweets();
        }

        /// <summary>
        /// Text that isn't a number from 0 to 65535 is ignored; a valid count appends that many
        /// columns and another strip.
        /// </summary>
        private void numOfUsersButton_Click(object sender, RoutedEventArgs e)
        {
            ushort numberOfUsers;
            if (UInt16.TryParse(numOfUsersTextBox.Text, out numberOfUsers))
            {
                prepareCanvasForUsers(numberOfUsers);
            }
        }
    }
}
