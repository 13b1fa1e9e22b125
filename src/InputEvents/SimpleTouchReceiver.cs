using System.Windows;

namespace InputEvents
{
    /// <summary>
    /// A window that takes the touches found on the wall, and that is started once the number of
    /// users is known.
    /// </summary>
    public interface SimpleTouchReceiver
    {
        void touchHasBegun(uint touchId, Point location);
        void touchMoved(uint touchId, Point location);
        void touchHasEnded(uint touchId);
        void longpressOccured(uint touchId, Point location);
        void setNumberOfUsers(uint numOfUsers);
        void start();
    }
}
