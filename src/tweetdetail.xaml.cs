/*
 * Larger view of one tweet showing name, nickname, date, text and image; each property is
 * write-only and fills one XAML element. The constructor adds a drop shadow cast below the control
 * and hooks Loaded so the image can be sized to the control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace KinectStreams
{
    /// <summary>
    /// Interaction logic for TweetDetail.xaml
    /// </summary>
    public partial class TweetDetail : UserControl
    {
        public TweetDetail()
        {
            InitializeComponent();
            this.Loaded += TweetDetail_Loaded;

            DropShadowEffect myDropShadowEffect = new DropShadowEffect();

            myDropShadowEffect.Color = Color.FromRgb(0, 0, 0);

            myDropShadowEffect.BlurRadius = 20;
            myDropShadowEffect.ShadowDepth = 5;

            // Set the angle from which light is cast to 270 degrees.
            myDropShadowEffect.Direction = 270;

            this.Effect = myDropShadowEffect;
        }

        private void TweetDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualHeight is only known after layout, so the image gets 60% of it here, for
            // example 300 for a control 500 high.
            this.tweetImage.Height = this.ActualHeight * 0.6;
        }

        public String userName { set { nameLabel.Content = value; } }
        public String nickName { set { nickLabel.Content = value; } }
        /// <summary>
        /// Shows only day and month, for example 5.3. for 5 March.
        /// </summary>
        public DateTime time { set { timeLabel.Content = value.Day + "." + value.Month + "."; } }
        public String tweetText { set { tweetTextBlock.Text = value; } }
        public String imageUrl { set { tweetImage.Source = new BitmapImage(new Uri(value, UriKind.Absolute)); } }
    }
}
