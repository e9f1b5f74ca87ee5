/*
 * Holds one process-wide creator delegate for message window printers; Create invokes whatever was
 * registered last, or returns null when nothing was.
 */
using System;

namespace AtlasCore.Refactor.AppManager {
    public static class MessageWindowPrinterFactory
    {
        private static Func<IMessageWindowPrinter> _creator;

        public static void Register(Func<IMessageWindowPrinter> creator)
        {
            _creator = creator;
        }

        public static IMessageWindowPrinter Create()
        {
            return _creator?.Invoke();
        }

    }
}
