/*
 * Coloured strip with a centred label that hands a dropped cell's tweet and userId to
 * Twitter.retweet.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace KinectStreams
{
    class RetweetZone : Canvas
    {
        public RetweetZone()
        {
            this.Background = new SolidColorBrush(Color.FromArgb(255, 220, 231, 117));
            this.Loaded += RetweetZone_Loaded;
        }

        /// <summary>
        /// The label is built on Loaded because only then do ActualWidth and ActualHeight hold the
        /// strip's laid-out size for the label to copy.
        /// </summary>
        private void RetweetZone_Loaded(object sender, RoutedEventArgs e)
        {
            Label label = new Label();
            label.FontWeight = FontWeights.SemiBold;
            label.Width = this.ActualWidth;
            label.Height = this.ActualHeight;
            label.HorizontalContentAlignment = HorizontalAlignment.Center;
            label.VerticalContentAlignment = VerticalAlignment.Center;
            label.Content = "RETWEET ZONE";
            label.FontSize = 40;

            Canvas.SetTop(label, 0);
            Canvas.SetLeft(label, 0);

            this.Children.Add(label);
        }

        public void retweet(TweetCell cell)
        {
            Twitter.retweet(cell.tweet, cell.userId);
        }
    }
}
