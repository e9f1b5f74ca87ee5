// Stand-in for the NotificationIconSharp tray icon library: see NotificationIcon.cs. The stand-in sends no
// desktop notifications, so this event is never raised.
using System;

namespace NotificationIconSharp
{
    public static class NotificationManager
    {
        public static event Action<string> NotificationIconSelectedEvent;
    }
}
