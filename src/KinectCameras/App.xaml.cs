/*
 * WPF application class whose constructor does nothing beyond calling the Application base
 * constructor.
 */
using System.Windows;

namespace KinectCameras
{
    public partial class App : Application
    {
        public App() : base()
        {
        }
    }
}
