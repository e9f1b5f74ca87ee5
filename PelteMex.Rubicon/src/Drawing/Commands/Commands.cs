/*
 * Defines the command objects that describe renderer requests: progress, highlight, hover,
 * selection, marquee, scan, spray, freeform and video control. Each command reports its kind
 * through Type and the atom ids it touches through GetAffectedAtomsIds. AtomRendererCommandEvent
 * pairs a command with its options. Selection and scan commands copy design selections into
 * SelectedAtom values holding the id, frame style, caps and inside flag. Video commands carry a
 * writable Result of the generic type, which nothing in these classes sets.
 */
using PelteMex.Atom;
using PelteMex.AppManager;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using Common.NetStandard.RubiconInterface;
using PelteMex.Rubicon.Rubicon;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.AtlasCore.NetStandard.Media;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Command can be replaced after construction; Options is fixed by the constructor.
    /// </summary>
    public class AtomRendererCommandEvent
    {
        public AtomRendererCommandEvent(IAtomRendererCommand command, RendererCommandOptions options)
        {
            Command = command;
            Options = options;
        }

        public IAtomRendererCommand Command { get; set; }
        public RendererCommandOptions Options { get; }
    }

    public class ContentProgressCommand : IAtomRendererCommand
    {
        public string AtomId { get; }
        public AtomContentProgressState State { get; }
        public int? Percentage { get; }
        public TranslatableString ErrorMessage { get; }

        /// <summary>
        /// Always sets the InProgress state, with the percentage passed through unchanged,
        /// including null.
        /// </summary>
        public ContentProgressCommand(string atomId, int? percentage) : this(atomId, AtomContentProgressState.InProgress, percentage)
        {
        }
        /// <summary>
        /// Chains with a null percentage and then sets ErrorMessage. This is the only constructor
        /// that fills it; the others leave it null.
        /// </summary>
        public ContentProgressCommand(string atomId, TranslatableString errorMessage) : this(atomId, AtomContentProgressState.Error, null)
        {
            ErrorMessage = errorMessage;
        }

        public ContentProgressCommand(string atomId, AtomContentProgressState state, int? percentage = null)
        {
            // Complete forces 100 whatever the argument, so (id, Complete, 40) gives Percentage
            // 100. Every other state keeps the argument as given, null included.
            Percentage = (state == AtomContentProgressState.Complete) ? 100 : percentage;
            AtomId = atomId;
            State = state;
        }

        public AtomCommandType Type => AtomCommandType.ContentProgress;
        public IEnumerable<string> GetAffectedAtomsIds()
        {
            // The id is yielded even when it is null, unlike the commands that check for null.
            yield return AtomId;
        }
    }

    class FreeformCreationCommand : IAtomRendererCommand
    {
        /// <summary>
        /// Reads atom.UniqueId at construction, so atom must not be null. The vertex array is kept
        /// as the same reference that was passed in.
        /// </summary>
        public FreeformCreationCommand(FreeformButton atom, FreeformMoveState state, AtomPoint[] verts)
        {
            AtomId = atom.UniqueId;
            State = state;
            Verts = verts;
        }

        public AtomCommandType Type => AtomCommandType.FreeformCreationCommand;
        public string AtomId { get; }
        public AtomPoint[] Verts { get; }
        public FreeformMoveState State { get; }

        /// <summary>
        /// Reports no affected atoms even though it carries an AtomId.
        /// </summary>
        public IEnumerable<string> GetAffectedAtomsIds() => Enumerable.Empty<string>();
    }

    public class HighlightCommand : IAtomRendererCommand
    {
        public AtomCommandType Type => AtomCommandType.Highlight;
        public string AtomId { get; }
        public bool HighlightOn { get; }
        public Color HighlightColor { get; }
        public HighlightStyle HighlightStyle { get; }
        public bool IsZoomed { get; }

        public HighlightCommand(string atomId, bool highlightOn, Color highlightColor, HighlightStyle highlightStyle, bool isZoomed)
        {
            AtomId = atomId;
            HighlightOn = highlightOn;
            HighlightColor = highlightColor;
            HighlightStyle = highlightStyle;
            IsZoomed = isZoomed;
        }

        public IEnumerable<string> GetAffectedAtomsIds()
        {
            // Builds a new one-item list on each call; a null id is included as an item.
            return new List<string> { AtomId };
        }
    }

    class MarqueeCommand : IAtomRendererCommand
    {
        public MarqueeCommand(AtomRect rect, bool visible)
        {
            Rect = rect;
            Visible = visible;
        }

        public AtomCommandType Type => AtomCommandType.Marquee;
        public AtomRect Rect { get; }
        public bool Visible { get; }
        /// <summary>
        /// A marquee rectangle is not tied to any atom, so no ids are reported.
        /// </summary>
        public IEnumerable<string> GetAffectedAtomsIds() => Enumerable.Empty<string>();
    }

    public class PendingSelectionCommand : IAtomRendererCommand
    {
        public AtomCommandType Type => AtomCommandType.PendingSelection;
        public string AtomId { get; }
        /// <summary>
        /// Nullable, but both constructors assign it from an int, so it is never null here.
        /// </summary>
        public int? Percentage { get; }
        public Color HighlightColor { get; }
        public PendingSelectionStyle Style { get; }

        public PendingSelectionCommand(string atomId, int percentSelected, Color highlightColor)
        {
            AtomId = atomId;
            Percentage = percentSelected;
            HighlightColor = highlightColor;
            // Clock is the style used when the caller gives none.
            Style = PendingSelectionStyle.Clock;
        }

        public PendingSelectionCommand(string atomId, int percentSelected, Color highlightColor, PendingSelectionStyle style)
        {
            AtomId = atomId;
            Percentage = percentSelected;
            HighlightColor = highlightColor;
            Style = style;
        }
        public IEnumerable<string> GetAffectedAtomsIds()
        {
            return new List<string> { AtomId };
        }
    }

    class ScanToolCommand : IAtomRendererCommand
    {
        public ScanToolCommand(List<Atom.Atom> scanableAtoms, DesignSelection activeGroup, DesignSelection hotGroup, int overlayWidth, int overlayHeight)
        {
            // This is a deferred LINQ query, so it is evaluated again on each enumeration. That
            // means it reflects later changes to scanableAtoms. Every atom needs a non-null Parent
            // at that time. ScanOrder is kept only when the parent's GroupScanType is Scan and is
            // null otherwise, and all items share the same overlay size.
            ScanableAtoms =
                from Atom.Atom a in scanableAtoms
                select new ScanAtom(
                    a.UniqueId,
                    (a.Parent.GroupScanType == GroupScanType.Scan) ? a.ScanOrder : (int?)null,
                    overlayWidth,
                    overlayHeight,
                    a.IsScanGroup(ScreenModelFlags.CD_SCAN_GROUP));

            State = AtomScanState.ScanTool;

            // Both groups are optional; a null argument leaves the matching property null.
            if (activeGroup != null)
            {
                ActiveGroup = new SelectedAtom(
                    activeGroup.Atom.UniqueId,
                    activeGroup.SelectionFrameStyle,
                    activeGroup.SelectionFrameCaps,
                    activeGroup.Inside
                );
            }

            if (hotGroup != null)
            {
                HotGroup = new SelectedAtom(
                    hotGroup.Atom.UniqueId,
                    hotGroup.SelectionFrameStyle,
                    hotGroup.SelectionFrameCaps,
                    hotGroup.Inside
                );
            }
        }

        /// <summary>
        /// Marks scanning Complete and leaves ScanableAtoms, ActiveGroup and HotGroup null.
        /// </summary>
        public ScanToolCommand()
        {
            State = AtomScanState.Complete;
        }

        public AtomCommandType Type => AtomCommandType.ScanTool;

        public IEnumerable<ScanAtom> ScanableAtoms { get; }
        public AtomScanState State { get; }
        public SelectedAtom ActiveGroup { get; }
        public SelectedAtom HotGroup { get; }

        public IEnumerable<string> GetAffectedAtomsIds()
        {
            // A command built without atoms reports an empty sequence instead of null.
            return ScanableAtoms?.Select((a) => a.Id) ?? Enumerable.Empty<string>();
        }
    }

    class ScanAtom
    {
        /// <summary>
        /// groupSeletable is stored as GroupSelectable; ScanToolCommand passes the atom's
        /// IsScanGroup result for CD_SCAN_GROUP.
        /// </summary>
        public ScanAtom(string id, int? scanOrder, int overlayWidth, int overlayHeight, bool groupSeletable)
        {
            Id = id;
            ScanOrder = scanOrder;
            OverlayWidth = overlayWidth;
            OverlayHeight = overlayHeight;
            GroupSelectable = groupSeletable;
        }

        public string Id { get; }
        public int? ScanOrder { get; }
        public int OverlayWidth { get; }
        public int OverlayHeight { get; }
        public bool GroupSelectable { get; }
    }

    public class SetHoverAtomCommand : IAtomRendererCommand
    {
        public SetHoverAtomCommand(string atomId, SelectionFrameStyle style)
        {
            AtomId = atomId;
            Style = style;
        }

        public AtomCommandType Type => AtomCommandType.Hover;

        public string AtomId { get; }

        public SelectionFrameStyle Style { get; }

        public IEnumerable<string> GetAffectedAtomsIds()
        {
            // A null id yields nothing, so clearing the hover affects no atoms.
            if (AtomId != null) yield return AtomId;
        }
    }

    class SetMoveTargetCommand : IAtomRendererCommand
    {
        public SetMoveTargetCommand(string atomId)
        {
            AtomId = atomId;
        }

        public AtomCommandType Type => AtomCommandType.MoveTarget;

        public string AtomId { get; }

        public IEnumerable<string> GetAffectedAtomsIds()
        {
            if (AtomId != null) yield return AtomId;
        }
    }

    public class SetSelectedAtomsCommand : IAtomRendererCommand
    {
        /// <summary>
        /// A null list passes null through to the other constructor, so Atoms ends up null. Each
        /// entry needs a non-null Atom, because its UniqueId is read.
        /// </summary>
        public SetSelectedAtomsCommand(DesignSelectionList list)
            : this(
                   list?.Select(d => new SelectedAtom(
                       d.Atom.UniqueId,
                       d.SelectionFrameStyle,
                       d.SelectionFrameCaps,
                       d.Inside)
                   ))
        { }

        public SetSelectedAtomsCommand( IEnumerable<SelectedAtom> selectedAtoms)
        {
            // ToList runs the projection now, so the selection is captured at construction and
            // later changes to the source do not affect it.
            Atoms = selectedAtoms?.ToList();
        }

        public AtomCommandType Type => AtomCommandType.Selected;

        public IEnumerable<SelectedAtom> Atoms { get; }

        public IEnumerable<string> GetAffectedAtomsIds()
        {
            // A null Atoms gives an empty sequence, so callers never get null.
            return Atoms?.Select(a => a.Id) ?? Enumerable.Empty<string>();
        }
    }

    public class SelectedAtom
    {
        public SelectedAtom(string id, SelectionFrameStyle style, SelectionFrameCaps caps, bool inside)
        {
            Id = id;
            Style = style;
            Caps = caps;
            Inside = inside;
        }

        public string Id { get; }
        public SelectionFrameStyle Style { get; }
        public SelectionFrameCaps Caps { get; }
        public bool Inside { get; }
    }

    public class ShowSymbolWindowCommand : IAtomRendererCommand
    {
        public ShowSymbolWindowCommand(string atomId, ImageDrawShape smartSym)
        {
            AtomId = atomId;
            SmartSym = smartSym;
        }

        public AtomCommandType Type => AtomCommandType.ShowSymbolWindowCommand;
        public string AtomId { get; }
        public ImageDrawShape SmartSym { get; }

        public IEnumerable<string> GetAffectedAtomsIds()
        {
            if (AtomId != null) yield return AtomId;
        }
    }

    class SprayCommand : IAtomRendererCommand
    {
        public SprayCommand(string atomId, List<ArrayOpItem> items)
        {
            AtomId = atomId;
            // Copies the items into an array at construction, so later changes to the list are not
            // seen; items must not be null.
            Items = items.ToArray();
            State = AtomSprayState.Spray;
        }

        /// <summary>
        /// Marks the spray Complete with no atom and no items, so no ids are reported.
        /// </summary>
        public SprayCommand()
        {
            State = AtomSprayState.Complete;
        }

        public AtomCommandType Type => AtomCommandType.Spray;
        public string AtomId { get; }
        public ArrayOpItem[] Items { get; }
        public AtomSprayState State { get; }

        public IEnumerable<string> GetAffectedAtomsIds()
        {
            if (AtomId != null) yield return AtomId;
        }
    }

    /// <summary>
    /// Result is a slot of type TReturn that the command carries back. The affected-id list is
    /// always empty for video commands, whatever AtomId holds.
    /// </summary>
    public class VideoCommand<TReturn> : IAtomRendererCommand<TReturn>
    {
        public string AtomId { get; }
        public TReturn Result { get; set; }

        public AtomCommandType Type => AtomCommandType.VideoCommand;
        public AtomVideoCommandType VideoCommandType { get; }

        public VideoCommand(string atomId, AtomVideoCommandType videoCommandType)
        {
            AtomId = atomId;
            VideoCommandType = videoCommandType;
        }

        public IEnumerable<string> GetAffectedAtomsIds()
        {
            return Enumerable.Empty<string>();
        }
    }

    /// <summary>
    /// Each subclass below fixes its VideoCommandType through the base constructor and adds only
    /// the values that operation needs.
    /// </summary>
    public class SetVolumeCommand : VideoCommand<bool>
    {
        public int Volume { get; }

        public SetVolumeCommand(string atomId, int volume) : base(atomId, AtomVideoCommandType.SetVolume)
        {
            Volume = volume;
        }
    }

    public class SetMutedCommand : VideoCommand<bool>
    {
        public bool Muted { get; }

        public SetMutedCommand(string atomId, bool muted) : base(atomId, AtomVideoCommandType.SetMuted)
        {
            Muted = muted;
        }
    }

    public class SetRepeatCommand : VideoCommand<bool>
    {
        public bool Repeat { get; }

        public SetRepeatCommand(string atomId, bool repeat) : base(atomId, AtomVideoCommandType.SetRepeat)
        {
            Repeat = repeat;
        }
    }

    public class SetPositionCommand : VideoCommand<bool>
    {
        public long Position { get; }

        public SetPositionCommand(string atomId, long position) : base(atomId, AtomVideoCommandType.SetPosition)
        {
            Position = position;
        }
    }

    public class RegisterVideoCallbacks : VideoCommand<bool>
    {
        public IRubiconCallback OnItemLoadedCallback { get; }
        public IRubiconCallback OnItemCompletedCallback { get; }

        /// <summary>
        /// Both callbacks are stored as given; nothing here checks them for null.
        /// </summary>
        public RegisterVideoCallbacks(string atomId, IRubiconCallback onItemLoadedCallback, IRubiconCallback onItemCompletedCallback) : base(atomId, AtomVideoCommandType.RegisterCallbacks)
        {
            OnItemLoadedCallback = onItemLoadedCallback;
            OnItemCompletedCallback = onItemCompletedCallback;
        }
    }

    public class PreloadVideoCommand : VideoCommand<bool>
    {
        public string MediaRecordName { get; }
        public bool Repeat { get; }

        public PreloadVideoCommand(string atomId, string mediaRecordName, bool repeat) : base(atomId, AtomVideoCommandType.Preload)
        {
            MediaRecordName = mediaRecordName;
            Repeat = repeat;
        }
    }

    /// <summary>
    /// A settable status record; it is the Result type that GetPlayerStatusCommand carries.
    /// </summary>
    public class PlayerStatus : IPlayerStatus
    {
        public PlayerState PlayerState { get; set; }
        public int Volume { get; set; }
        public long Duration { get; set; }
        public long Position { get; set; }
        public bool Muted { get; set; }
        public bool Repeat { get; set; }
        public string PlaybackUri { get; set; }
    }

    public class GetPlayerStatusCommand : VideoCommand<PlayerStatus>
    {
        public GetPlayerStatusCommand(string atomId) : base(atomId, AtomVideoCommandType.GetPlayerStatus) { }
    }
}
