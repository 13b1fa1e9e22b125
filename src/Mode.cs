namespace KinectStreams
{
    /// <summary>
    /// The stream that the main window shows.
    /// </summary>
    public enum Mode
    {
        Color,
        Depth,
        Infrared
    }
}
