/*
 * Canvas that stacks tweet cells vertically in a list whose order fixes each cell's slot.
 * addTweetCell puts a cell at the front and animates every cell to its slot, removeTweetCell
 * closes the gap, and the hit test returns the topmost cell under a point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace KinectStreams
{
    class MyCanvas : Canvas
    {
        private List<TweetCell> tweetCells = new List<TweetCell>();
        public double cellHeight = 0;
        public double spaceHeight = 0;

        private TweetCell activeCell = null;


        public MyCanvas()
        {
        }

        /// <summary>
        /// The comparisons are strict, so a point on an edge misses the cell; among overlapping
        /// hits the highest ZIndex wins, and the result is also kept in activeCell.
        /// </summary>
        private TweetCell isThereTweetCellInLocation(int x, int y)
        {
            TweetCell cell = null;

            foreach (var tweetCell in tweetCells)
            {
                if (y > Canvas.GetTop(tweetCell) && y < Canvas.GetTop(tweetCell) + tweetCell.ActualHeight && x > Canvas.GetLeft(tweetCell) && x < Canvas.GetLeft(tweetCell) + tweetCell.ActualWidth)
                {
                    if (cell != null)
                    {
                        if (Panel.GetZIndex(tweetCell) > Panel.GetZIndex(cell))
                            cell = tweetCell;
                    }
                    else
                        cell = tweetCell;
                }
            }

            activeCell = cell;

            return cell;
        }

        public TweetCell getTweetCellAtLocation(int x, int y)
        {
            TweetCell cell = isThereTweetCellInLocation(x, y);

            return cell;
        }

        public void removeTweetCell(TweetCell cell)
        {
            if (cell != null)
            {
                int index = tweetCells.IndexOf(cell);
                this.Children.Remove(cell);
                tweetCells.Remove(cell);

                // Rearranges only when a cell followed the removed one.
                if (index < tweetCells.Count)
                {
                    Console.WriteLine("Rearranging tweet cells");
                    rearrrangeTweetCells();
                }
            }
        }

        /// <summary>
        /// The slot at index i has top i × height + spaceHeight × (i + 1), so with height 100 and
        /// spacing 10, slots 0 and 2 sit at 10 and 230. On completion the animation is removed,
        /// because it would keep holding Top, and the final value is set directly.
        /// </summary>
        private void rearrrangeTweetCells()
        {
            foreach (var cell in tweetCells)
            {
                DoubleAnimation a = new DoubleAnimation(tweetCells.IndexOf(cell) * cell.ActualHeight + spaceHeight * (tweetCells.IndexOf(cell) + 1), new Duration(TimeSpan.FromMilliseconds(350)));
                
                a.Completed += (object s, EventArgs e) =>
                {
                    cell.BeginAnimation(Canvas.TopProperty, null);
                    Canvas.SetTop(cell, tweetCells.IndexOf(cell) * cell.ActualHeight + spaceHeight * (tweetCells.IndexOf(cell) + 1));
                };

                cell.BeginAnimation(Canvas.TopProperty, a);
            }
        }

        public void addTweetCell(TweetCell cell)
        {
            // ZIndex is the count before insertion, so the newest cell draws above the rest.
            Panel.SetZIndex(cell, tweetCells.Count);
            this.Children.Add(cell);

            tweetCells.Insert(0, cell);
            rearrrangeTweetCells();
        }

        /// <summary>
        /// Appends at the end without a slot, a ZIndex or an animation.
        /// </summary>
        public void addNewTweetCell(TweetCell cell)
        {
            this.Children.Add(cell);
            tweetCells.Add(cell);
        }

        public int getNumberOfTweets()
        {
            return tweetCells.Count;
        }
    }
}
