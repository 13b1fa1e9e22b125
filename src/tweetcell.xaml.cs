/*
 * User control that shows one tweet as a card. Its write-only setters put the author, the text and
 * the image into the XAML elements, and the constructor casts a soft black shadow below the card.
 * tweet and userId are public fields for callers to keep alongside the cell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Tweetinvi.Models;
using System.Windows.Media.Effects;

namespace KinectStreams
{
    /// <summary>
    /// Interaction logic for TweetCell.xaml
    /// </summary>
    public partial class TweetCell : UserControl
    {
        public ITweet tweet;
        public int userId;
        public TweetCell()
        {
            InitializeComponent();
            DropShadowEffect myDropShadowEffect = new DropShadowEffect();

            myDropShadowEffect.Color = Color.FromRgb(0, 0, 0);
            myDropShadowEffect.BlurRadius = 20;
            myDropShadowEffect.ShadowDepth = 4;

            // Set the direction of where the shadow is cast to 270 degrees.
            myDropShadowEffect.Direction = 270;

            this.Effect = myDropShadowEffect;
        }
        public String postedBy { set { postedByLabel.Content = value; } }
        public String tweetText { set { tweetTextBlock.Text = value; } }
        /// <summary>
        /// The value must be an absolute URI, and the image is loaded from it.
        /// </summary>
        public String imageUrl { set { image.Source = new BitmapImage(new Uri(value, UriKind.Absolute)); } }
    }
}
