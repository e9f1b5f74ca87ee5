/*
 * Turns highlight and pending-selection requests for screen model items, atoms and screen
 * rectangles into drawing commands sent through a static AtomCommander. Each method returns false
 * without sending anything when no commander is set. It returns true once the command has been
 * queued asynchronously, so true does not mean the highlight has been drawn. InputHelperRegistry
 * registers one instance with ScreenModelHelperFactory.
 */
using PelteMex.Atom;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Rubicon;
using System.Drawing;

namespace PelteMex.Rubicon.Input
{
    class InputHelper : IScreenModelHelper
    {
        /// <summary>
        /// This is static, so every InputHelper instance shares the commander, and it must be set
        /// before any highlight succeeds.
        /// </summary>
        public static IAtomCommander AtomCommander { get; set; }
        public static IInputCommander InputCommander { get; set; }

        public bool HighlightScreenModelItem(IScreenModelItem item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
        {
            if (AtomCommander == null)
            {
                return false;
            }

            HighlightCommand command = new HighlightCommand(item.ExternalId, highlightOn, highlightColor, highlightStyle, isZoomed);
            AtomCommander.SendCommandAsync(command);
            return true;
        }

        public bool HighlightAtom(PelteMex.Atom.Atom item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed)
        {
            if (AtomCommander == null)
            {
                return false;
            }

            HighlightCommand command = new HighlightCommand(item.UniqueId, highlightOn, highlightColor, highlightStyle, isZoomed);
            AtomCommander.SendCommandAsync(command);
            return true;
        }

        public bool HighlightArbitraryScreenArea(Rectangle area, Color highlightColor, bool removePrevious)
        {
            // Wraps the single rectangle in an array so both overloads share the padding logic.
            return this.HighlightArbitraryScreenArea(new Rectangle[] { area }, highlightColor, removePrevious);
        }

        public bool HighlightArbitraryScreenArea(Rectangle[] areas, Color highlightColor, bool removePrevious)
        {
            if (AtomCommander == null)
            {
                return false;
            }

            ArbitraryHighlightsCommand command = null;

            // A null array is forwarded as null rectangles, still carrying the removePrevious
            // flag.
            if (areas == null)
            {
                command = new ArbitraryHighlightsCommand(null, highlightColor, removePrevious);
            }
            else
            {
                // Each area is shrunk by the padding on every side: 10,20,100x50 becomes
                // 12,22,96x46.
                int padding = 2;
                AtomRect[] rects = new AtomRect[areas.Length];
                for (int i = 0; i < areas.Length; i++)
                {
                    Rectangle area = areas[i];
                    rects[i] = new AtomRect(area.X + padding, area.Y + padding, area.Width - padding * 2, area.Height - padding * 2);
                }

                command = new ArbitraryHighlightsCommand(rects, highlightColor, removePrevious);
            }

            AtomCommander.SendCommandAsync(command);
            return true;
        }

		public bool ShowPendingSelection( IScreenModelItem item, ushort percentage, Color highlightColor )
		{
            if (AtomCommander == null)
            {
                return false;
            }

            // The feedback style is looked up from the shared eye-tracking settings on every call,
            // so a settings change applies to the next pending-selection update.
            PendingSelectionCommand command = new PendingSelectionCommand(item.ExternalId, percentage, highlightColor, EyeTrackingSettings.Factory(null).GetFeedbackStyle());
            AtomCommander.SendCommandAsync(command);
            return true;
		}
    }

    static class InputHelperRegistry
    {
        /// <summary>
        /// Adds a new InputHelper to the factory each time it is called.
        /// </summary>
        public static void Register()
        {
            ScreenModelHelperFactory.RegisterHelper(new InputHelper());
        }
    }
}
