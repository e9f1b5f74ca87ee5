/*
 * Screen model item with no target atom, built from a rectangle and flags and always reported as
 * injected. Setting Highlighted or PendingSelectionPercentage stores the value and raises the
 * matching event, and DoExternalSelection raises Selection. Listeners therefore react to every
 * change made through these members.
 */
using System;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
    [RubiconObjectProxyable]
    public class VirtualScreenModelItem : IScreenModelItem
    {
        /// <summary>
        /// This shorter constructor uses identifier 0, an empty external id and no audio cue.
        /// </summary>
        public VirtualScreenModelItem(Rectangle rect, ScreenModelItemFlags flags)
            : this(rect, 0, "", null, flags)
        {
        }

        public VirtualScreenModelItem(Rectangle rect, int internalIdentifier, string externalId, string audioCue, ScreenModelItemFlags flags)
        {
            TargetAtom = null;
            BoundingBox = rect;
            Identifier = internalIdentifier;
            ExternalId = externalId;
            AudioCue = audioCue;
            Flags = flags;
        }

        public ScreenModelItemFlags Flags { get; set; }
        public Atom.Atom TargetAtom { get; set; }
        public Rectangle BoundingBox { get; set; }
        public int Identifier { get; set; }
        public string ExternalId { get; private set; }
        public string AudioCue { get; set; }
        public bool IsInjected => true;

        public event HighlightEventHandler Highlight;
        public event Action Selection;
        public event PendingSelectionEventHandler PendingSelection;

        private bool _Highlighted;
        public bool Highlighted
        {
            get { return _Highlighted; }
            // Highlight is raised on every set, even when the value is unchanged, with the current
            // colour, style and zoom. Set those first so that they reach listeners.
            set
            {
                _Highlighted = value;
                Highlight?.Invoke(value, HighlightColor, HighlightStyle, Zoomed);
            }
        }

        public Color HighlightColor { get; set; }

        public HighlightStyle HighlightStyle { get; set; }

        public bool Zoomed { get; set; }

        private int _PendingSelectionPercentage;
        public int PendingSelectionPercentage
        {
            get { return _PendingSelectionPercentage; }
            set
            {
                _PendingSelectionPercentage = value;

                // The value is clamped to 0..100 before the event is raised: 150 becomes 100 and
                // -5 becomes 0.
                if (_PendingSelectionPercentage < 0)
                    _PendingSelectionPercentage = 0;
                if (_PendingSelectionPercentage > 100)
                    _PendingSelectionPercentage = 100;

                DoPendingSelection(_PendingSelectionPercentage);
            }
        }

        public void DoExternalSelection()
        {
            Selection?.Invoke();
        }

        /// <summary>
        /// Calling this directly skips the clamping and leaves the stored percentage unchanged. The
        /// feedback style is fetched through EyeTrackingSettings.Factory(null) on each call.
        /// </summary>
        public void DoPendingSelection(int percentComplete)
        {
            PendingSelection?.Invoke(percentComplete, EyeTrackingSettings.Factory(null).GetFeedbackStyle());
        }
    }
}
