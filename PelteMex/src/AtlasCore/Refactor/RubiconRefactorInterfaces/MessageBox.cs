/*
 * Routes every static Show overload to one IMessageBoxService installed through SetShower, passing
 * the arguments unchanged and returning the service's DialogReturn. The service sits in a static
 * field, so the last SetShower call applies to the whole process. SetShower must run before any
 * Show, because each overload dereferences the field directly.
 */
using PelteMex.Interfaces;

namespace AtlasCore.Refactor.RubiconRefactorInterfaces {
    public static class MessageBox {
        /// <summary>
        /// Null until SetShower is called; a Show call before then throws NullReferenceException.
        /// </summary>
        private static IMessageBoxService _messageBoxService;

        public static void SetShower(IMessageBoxService service)
        {
            _messageBoxService = service;
        }
        public static DialogReturn Show(
            string text)
        {
            return _messageBoxService.Show(text);
        }

        public static DialogReturn Show(
            string text,
            string caption)
        {
            return _messageBoxService.Show(text, caption);
        }

        public static DialogReturn Show(
            string text,
            string caption,
            MessageBoxButtons buttons)
        {
            return _messageBoxService.Show(text, caption, buttons);
        }

        /// <summary>
        /// Labels can be listed inline after the buttons, as in Show(t, c, b, "Save", "Discard"),
        /// and are forwarded as one array.
        /// </summary>
        public static DialogReturn Show(
            string text,
            string caption,
            MessageBoxButtons buttons,
            params string[] customButtonLabels)
        {
            return _messageBoxService.Show(text, caption, buttons, customButtonLabels);
        }

        public static DialogReturn Show(
            string text,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon)
        {
            return _messageBoxService.Show(text, caption, buttons, icon);
        }

        public static DialogReturn Show(
            string text,
            string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton)
        {
            return _messageBoxService.Show(text, caption, buttons, icon, defaultButton);
        }
    }
}
