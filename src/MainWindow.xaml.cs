/*
 * Hosts the Kinect viewer. On load, it opens the default sensor and a single reader for the color,
 * depth and infrared streams. On every arrival, each of the three frames is acquired and disposed,
 * but only the one matching the selected mode is converted and shown in the camera image. The
 * buttons switch the mode, flip the static display flags in Extensions, or start the wall through
 * TouchDetection. Closing the window disposes the reader and closes the sensor, skipping either
 * one that was never created.
 */
using Microsoft.Kinect;
using System;
using System.Windows;
using System.Windows.Controls;

namespace KinectStreams
{
    public partial class MainWindow : Window
    {
        private KinectSensor _sensor;
        private MultiSourceFrameReader _reader;

        /// <summary>
        /// Starts in Depth mode. Depth frames, and with them touch analysis, run from the first
        /// frame onward.
        /// </summary>
        private Mode _mode = Mode.Depth;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If no sensor is returned, no reader is opened and no frames ever arrive.
            _sensor = KinectSensor.GetDefault();

            if (_sensor != null)
            {
                _sensor.Open();

                // A multi-source reader delivers the three streams together in one event.
                _reader = _sensor.OpenMultiSourceFrameReader(FrameSourceTypes.Color | FrameSourceTypes.Depth | FrameSourceTypes.Infrared); 
                _reader.MultiSourceFrameArrived += Reader_MultiSourceFrameArrived;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (_reader != null)
            {
                _reader.Dispose();
            }

            if (_sensor != null)
            {
                _sensor.Close();
            }
        }
        
        private void Reader_MultiSourceFrameArrived(object sender, MultiSourceFrameArrivedEventArgs e)
        {

            // Acquiring gives null when the frame is already gone; then there is nothing to draw.
            MultiSourceFrame reference = e.FrameReference.AcquireFrame();
            if (reference == null)
            {
                return;
            }

            // Color
            using (ColorFrame frame = reference.ColorFrameReference.AcquireFrame())
            {
                // The using block disposes every acquired frame, whether it is drawn or not.
                if (frame != null)
                {
                    if (_mode == Mode.Color)
                    {
                        camera.Source = frame.ToBitmap();
                    }
                }
            }

            // Depth
            using (DepthFrame frame = reference.DepthFrameReference.AcquireFrame())
            {
                if (frame != null)
                {
                    if (_mode == Mode.Depth)
                    {
                        // The depth ToBitmap also runs TouchDetection.analyzeDepthFrame. Touches
                        // are therefore analysed only while Depth mode is selected.
                        camera.Source = frame.ToBitmap();
                    }
                }
            }
            
            // Infrared
            using (InfraredFrame frame = reference.InfraredFrameReference.AcquireFrame())
            {
                if (frame != null)
                {
                    if (_mode == Mode.Infrared)
                    {
                        camera.Source = frame.ToBitmap();
                    }
                }
            }

        }

        private void Color_Click(object sender, RoutedEventArgs e)
        {
            _mode = Mode.Color;
        }

        private void Depth_Click(object sender, RoutedEventArgs e)
        {
            _mode = Mode.Depth;
        }

        private void Infrared_Click(object sender, RoutedEventArgs e)
        {
            _mode = Mode.Infrared;
        }

        private void showVideoButton_Click(object sender, RoutedEventArgs e)
        {
            // Takes effect with the next depth frame.
            Extensions.showVideo = !Extensions.showVideo;
            showVideoButton.Content = Extensions.showVideo ? "Hide video" : "Show video";
        }

        private void startWallButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click passes a new MainWindowCanvas.
            TouchDetection.Instance.startWall(new MainWindowCanvas());
        }

        private void calibratedDataCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate state counts as false.
            Extensions.showCalibratedData = calibratedDataCheckBox.IsChecked == true;
        }
    }
}
