/*
 * Serves three icons, each read from an embedded resource stream on first access and kept in a
 * static field, so later reads return the same Icon object.
 */
using System.Drawing;

namespace BulletinBoard
{
    /// <summary>
    /// The icons of the taskbar tabs and overlay, embedded from src/Icons; each is loaded once.
    /// </summary>
    public static class PublicResources
    {
        static Icon _pinIcon;
        static Icon _notifyIcon;
        static Icon _evernoteNotifyIcon;

        public static Icon PinIcon
        {
            get { return _pinIcon ?? (_pinIcon = LoadIcon("PinIcon.ico")); }
        }

        public static Icon NotifyIcon
        {
            get { return _notifyIcon ?? (_notifyIcon = LoadIcon("NotifyIcon.ico")); }
        }

        public static Icon EvernoteNotifyIcon
        {
            get { return _evernoteNotifyIcon ?? (_evernoteNotifyIcon = LoadIcon("EvernoteNotifyIcon.ico")); }
        }

        static Icon LoadIcon(string name)
        {
            // The resource name is the fixed prefix plus the file name, e.g. "PinIcon.ico" gives
            // "BulletinBoard.Icons.PinIcon.ico".
            using (var stream = typeof(PublicResources).Assembly.GetManifestResourceStream("BulletinBoard.Icons." + name))
            {
                return new Icon(stream);
            }
        }
    }
}
