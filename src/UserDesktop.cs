/*
 * Shows one account's tweets as a stack of cells on its own MyCanvas inside a hidden-scrollbar
 * scroll viewer. When Twitter.getTweets returns null, it shows a centred log-in button instead.
 * The canvas is created when the panel loads, and the canvas's own Loaded event triggers the first
 * loadTweets, so sizes are known by then. The identifier ties the panel to a Twitter account slot
 * and a colour, and it can be set only once. Cells can be lifted out to the parent Canvas and
 * dropped in from other panels, with the canvas height growing so the content can scroll. The
 * detail view and the retweet pop-up are placed on the parent Canvas, which must be a Canvas,
 * while this panel is blurred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Tweetinvi;
using Tweetinvi.Models;

namespace KinectStreams
{
    class UserDesktop : ScrollViewer
    {
        /// <summary>
        /// At most this many tweets are laid out.
        /// </summary>
        private const int NUM_OF_TWEETS = 6;
        /// <summary>
        /// Share of the height given to cells. The remaining 12.5% is split over NUM_OF_TWEETS + 1
        /// gaps.
        /// </summary>
        private const double PERCENT_FOR_TWEETS = 0.875;

        private double cellHeight = 0;
        private double spaceHeight = 0;
        private Canvas retweetedInfo = null;
        /// <summary>
        /// -1 means unset. setIdentifier accepts a value only while the field is still -1.
        /// </summary>
        private int identifier = -1;
        private MyCanvas canvas = null;
        private TweetDetail tweetDetail = null;

        public SolidColorBrush color = null;

        public UserDesktop(SolidColorBrush color)
        {
            this.color = color;
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            Loaded += UserDesktop_Loaded;
        }

        private void UserDesktop_Loaded(object sender, RoutedEventArgs e)
        {
            // Sized to the panel's actual size at load time. This local shadows the field until it
            // is stored below.
            MyCanvas canvas = new MyCanvas();
            canvas.Width = ActualWidth;
            canvas.Height = ActualHeight;
            canvas.Background = color;
            Canvas.SetLeft(canvas, 0);
            Canvas.SetTop(canvas, 0);
            Content = canvas;
            this.canvas = canvas;

            canvas.MouseDown += UserDesktop_MouseDown;
            // Deferring loadTweets to the canvas's Loaded event means canvas.ActualWidth and
            // ActualHeight are available for layout.
            canvas.Loaded += Canvas_Loaded;
        }

        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            loadTweets();
        }

        public void loadTweets()
        {
            // clear previous tweets
            canvas.Children.Clear();

            // set colors for backgrounds
            SolidColorBrush[] colors = { 
                                            new SolidColorBrush(Color.FromArgb(255, 0, 172, 193)), 
                                            new SolidColorBrush(Color.FromArgb(255, 0, 137, 123)),
                                            new SolidColorBrush(Color.FromArgb(255, 67, 160, 71)),
                                            Brushes.Orange, Brushes.Yellow, Brushes.Brown
                                        };

            List<ITweet> tweets = Twitter.getTweets(identifier);

            if (tweets == null)     // user is not logged in to his account
            {
                Button button = new Button();
                button.FontSize = 25;
                button.Content = "Log in";
                button.Height = canvas.ActualHeight / 10;
                button.Width = canvas.ActualWidth / 5;
                button.Click += LoginButton_Click;
                // The button takes one tenth of the height and one fifth of the width, centred on
                // the canvas.
                Canvas.SetTop(button, (canvas.ActualHeight / 2) - (button.Height / 2));
                Canvas.SetLeft(button, (canvas.ActualWidth / 2) - (button.Width / 2));
                canvas.Children.Add(button);
            }
            else
            {
                // Example for a height of 800: cellHeight = 700 / 6 ≈ 116.67, and spaceHeight =
                // 100 / 7 ≈ 14.29.
                cellHeight = (canvas.ActualHeight * PERCENT_FOR_TWEETS) / NUM_OF_TWEETS;
                spaceHeight = (canvas.ActualHeight * (1 - PERCENT_FOR_TWEETS)) / (NUM_OF_TWEETS + 1);

                canvas.cellHeight = cellHeight;
                canvas.spaceHeight = spaceHeight;

                // Fewer cells are made when the timeline returns fewer tweets.
                for (int i = 0; i < NUM_OF_TWEETS && i < tweets.Count; i++)
                {
                    ITweet tweet = tweets.ElementAt(i);

                    TweetCell cell = new TweetCell();
                    cell.tweet = tweet;
                    cell.userId = identifier;

                    cell.postedBy = tweet.CreatedBy.Name;
                    cell.tweetText = tweet.Text;

                    // The identifier picks one of the six colours in turn.
                    cell.Background = colors[identifier % colors.Length];
                    cell.Height = cellHeight;
                    cell.Width = canvas.ActualWidth * 0.95;
                    Canvas.SetLeft(cell, canvas.ActualWidth * 0.025);
                    // getNumberOfTweets is read before this cell is added. If it returns 2 for i =
                    // 2, then with the sizes above, top = 233.33 + 42.86 ≈ 276.19.
                    Canvas.SetTop(cell, (cell.Height * canvas.getNumberOfTweets()) + (spaceHeight * (i + 1)));
                    // Only the first media item's URL is used.
                    if (tweet.Media.Count > 0)
                    {
                        var media = tweet.Media.ElementAt(0);
                        cell.imageUrl = media.MediaURL;
                    }
                    canvas.addNewTweetCell(cell);
                }
            }
        }

        private void UserDesktop_MouseDown(object sender, MouseButtonEventArgs e)
        {
           // Re-raises the mouse event on the parent. A parent that is not a Canvas makes the cast
           // throw.
           Canvas parentCanvas = (Canvas)this.Parent;
           parentCanvas.RaiseEvent(e);
        }

        public TweetCell tweetCellAtLocation(Point point)
        {
            // return cell that receives pointing
            int x = System.Convert.ToInt16(point.X - Canvas.GetLeft(this));
            // Converts parent coordinates to canvas coordinates: subtract the panel's left offset
            // and add the scroll offset. For example, (650, 100) with a left of 600 and an offset
            // of 50 becomes (50, 150). Convert.ToInt16 rounds and throws beyond ±32767.
            int y = System.Convert.ToInt16(point.Y + this.ContentVerticalOffset);
            TweetCell cell = canvas.getTweetCellAtLocation(x, y);
            return cell;
        }

        public void moveTweetCellToParent(TweetCell cell)
        {
            // move cell from this desktops canvas to its parents canvas
            Canvas.SetLeft(cell, Canvas.GetLeft(this) + Canvas.GetLeft(cell));
            // The inverse of tweetCellAtLocation, so the cell keeps its on-screen place. This
            // method does not add the cell to the parent canvas.
            Canvas.SetTop(cell, Canvas.GetTop(cell) - this.ContentVerticalOffset);

            canvas.removeTweetCell(cell);

            // Sets the canvas height to the larger of the content height and the viewport. For
            // example, 3 cells at the sizes above give 350 + 57.14 ≈ 407 < 800, so the height is
            // 800.
            canvas.Height = (canvas.getNumberOfTweets() * cellHeight) + ((canvas.getNumberOfTweets() + 1) * spaceHeight) > this.ActualHeight ? (canvas.getNumberOfTweets() * cellHeight) + ((canvas.getNumberOfTweets() + 1) * spaceHeight) : this.ActualHeight;
        }

        public void addTweetCell(TweetCell cell)
        {
            // add cell from another desktop canvas on proper position this desktop canvas

            Canvas.SetLeft(cell, Canvas.GetLeft(cell) - Canvas.GetLeft(this));

            // An animation holds the property after finishing. Completed therefore removes it, so
            // the local Top of 0 set next takes effect.
            DoubleAnimation animation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(350)));
            animation.Completed += (s, e) => {
                cell.BeginAnimation(Canvas.TopProperty, null);
                Canvas.SetTop(cell, 0);
            };
            cell.BeginAnimation(Canvas.TopProperty, animation);

            // Slides to the same 2.5% left margin that loadTweets uses.
            DoubleAnimation animation2 = new DoubleAnimation(canvas.ActualWidth * 0.025, new Duration(TimeSpan.FromMilliseconds(350)));
            animation2.Completed += (s, e) => {
                cell.BeginAnimation(Canvas.LeftProperty, null);
                Canvas.SetLeft(cell, canvas.ActualWidth * 0.025);
            };
            cell.BeginAnimation(Canvas.LeftProperty, animation2);

            // Later retweets from this cell use this panel's account.
            cell.userId = identifier;
            canvas.addTweetCell(cell);

            // Only grows the canvas. Shrinking happens in moveTweetCellToParent.
            if ((canvas.getNumberOfTweets() * cellHeight) + ((canvas.getNumberOfTweets() + 1) * spaceHeight) > this.ActualHeight)
            {
                canvas.Height = (canvas.getNumberOfTweets() * cellHeight) + ((canvas.getNumberOfTweets() + 1) * spaceHeight);
            }
        }

        /// <summary>
        /// A retweet pop-up is closed first, then an open detail view. Only when neither is open is
        /// a new detail shown. A null cell with nothing open does nothing.
        /// </summary>
        public void showDetailForCell(TweetCell cell)
        {
            if (retweetedInfo != null)
            {
                hideRetweetedInfo();
            }
            else if (tweetDetail != null)
            {
                Canvas parentCanvas = (Canvas)this.Parent;
                parentCanvas.Children.Remove(tweetDetail);

                tweetDetail = null;
                this.Effect = null;
            }
            else if (cell != null)
            {
                ITweet tweet = cell.tweet;

                TweetDetail detail = new TweetDetail();
                detail.Width = this.ActualWidth * 0.8;
                detail.Height = this.ActualHeight * 0.6;
                detail.Background = color;

                // Centred over this panel in parent coordinates, using the panel's left offset.
                Canvas.SetLeft(detail, this.ActualWidth / 2 - detail.Width / 2 + Canvas.GetLeft(this));
                Canvas.SetTop(detail, this.ActualHeight / 2 - detail.Height / 2);
                // The high Z index keeps the detail above the cells on the parent canvas.
                Panel.SetZIndex(detail, 999);

                detail.userName = tweet.CreatedBy.Name;
                detail.nickName = "@" + tweet.CreatedBy.ScreenName;
                detail.time = tweet.CreatedAt;
                detail.tweetText = tweet.Text;

                if (tweet.Media.Count > 0)
                    {
                        var media = tweet.Media.ElementAt(0);
                        detail.imageUrl = media.MediaURL;
                    }

                Canvas parentCanvas = (Canvas)this.Parent;
                parentCanvas.Children.Add(detail);

                tweetDetail = detail;

                // Blurs the panel behind the overlay until showDetailForCell clears it.
                BlurEffect effect = new BlurEffect();
                effect.Radius = 10;
                this.Effect = effect;
            }
        }

        public void showRetweetedInfo()
        {
            Canvas retweetPopUp = new Canvas();
            retweetPopUp.Height = 150;
            retweetPopUp.Width = 250;
            retweetPopUp.Background = color;

            Canvas.SetTop(retweetPopUp, this.Height / 2 - retweetPopUp.Height / 2);
            Canvas.SetLeft(retweetPopUp, this.Width / 2 - retweetPopUp.Width / 2 + Canvas.GetLeft(this));

            Canvas parentCanvas = (Canvas)this.Parent;
            parentCanvas.Children.Add(retweetPopUp);

            System.Windows.Media.Effects.DropShadowEffect shadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            shadowEffect.Color = Color.FromRgb(0, 0, 0);
            shadowEffect.BlurRadius = 20;
            shadowEffect.ShadowDepth = 4;
            shadowEffect.Direction = 270;
            retweetPopUp.Effect = shadowEffect;

            Label retweetedInfo = new Label();
            retweetedInfo.FontWeight = FontWeights.SemiBold;
            // The label is sized to the panel and centred on the pop-up, so its centred text sits
            // at the pop-up's centre.
            retweetedInfo.Width = this.ActualWidth;
            retweetedInfo.Height = this.ActualHeight;
            retweetedInfo.HorizontalContentAlignment = HorizontalAlignment.Center;
            retweetedInfo.VerticalContentAlignment = VerticalAlignment.Center;
            retweetedInfo.Content = "RETWEETED!";
            retweetedInfo.FontSize = 30;
            Canvas.SetTop(retweetedInfo, retweetPopUp.Height / 2 - retweetedInfo.Height / 2);
            Canvas.SetLeft(retweetedInfo, retweetPopUp.Width / 2 - retweetedInfo.Width / 2);
            retweetPopUp.Children.Add(retweetedInfo);

            BlurEffect blurEffect = new BlurEffect();
            blurEffect.Radius = 10;
            this.Effect = blurEffect;

            // Stored so that the next showDetailForCell removes this pop-up first.
            this.retweetedInfo = retweetPopUp;
        }

        private void hideRetweetedInfo()
        {
            Canvas parentCanvas = (Canvas)this.Parent;
            parentCanvas.Children.Remove(retweetedInfo);
            retweetedInfo = null;
            this.Effect = null;
        }

        public MyCanvas getCanvas()
        {
            return canvas;
        }

        public int getIdentifier()
        {
            return this.identifier;
        }

        public void setIdentifier(int identifier)
        {
            // Once set to 0 or above, later calls only log to the console and keep the old value.
            if (this.identifier > -1)
            {
                System.Console.WriteLine("Unable to set identifier, it has been already set");
            }
            else
            {
                this.identifier = identifier;
            }
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Login continues in Twitter.authenticateUser, which calls loadTweets on this panel
            // when done.
            Twitter.loginNewUser(this);
        }
    }
}
