// Stand-in for the NotificationIconSharp tray icon library, which no registry serves: it hands the icon on to
// Avalonia's own TrayIcon (shown where the desktop has a tray) and raises NotificationIconSelected when it is
// clicked. Only the members the helper calls. An empty icon path (no tray icon for this platform) shows nothing.
using System;
using Avalonia.Controls;

namespace NotificationIconSharp
{
    public delegate void NotificationIconSelectedHandler(NotificationIcon icon);

    public class NotificationIcon : IDisposable
    {
        private readonly TrayIcon _trayIcon;

        public NotificationIcon(string iconPath)
        {
            if (string.IsNullOrEmpty(iconPath))
                return;

            _trayIcon = new TrayIcon { Icon = new WindowIcon(iconPath), IsVisible = true };
            _trayIcon.Clicked += (sender, e) => NotificationIconSelected?.Invoke(this);
        }

        public event NotificationIconSelectedHandler NotificationIconSelected;

        public void Dispose()
        {
            _trayIcon?.Dispose();
        }
    }
}
