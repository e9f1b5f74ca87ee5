/*
 * Describes two renderer commands as plain data. One paints highlight rectangles in a colour. The
 * other moves atoms identified by id, each with an optional rounded screen location. Each command
 * reports the atom ids it touches through GetAffectedAtomsIds.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PelteMex.AppManager;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Commands
{
    public class ArbitraryHighlightsCommand : IAtomRendererCommand
    {
        public AtomCommandType Type => AtomCommandType.ArbitraryHighlights;

        public Color HighlightColor { get; }

        public AtomRect[] Areas { get; }
        
        public bool RemovePrevious { get; }

        public ArbitraryHighlightsCommand(AtomRect[] areas, Color highlightColor, bool removePrevious = true)
        {
            Areas = areas;
            HighlightColor = highlightColor;
            RemovePrevious = removePrevious;
        }

        /// <summary>
        /// Highlights name screen areas rather than atoms, so the affected-id list is always empty.
        /// </summary>
        public IEnumerable<string> GetAffectedAtomsIds()
        {
            return new List<string>();
        }
    }

    public class AtomMoveCommand : IAtomRendererCommand
    {
        public AtomCommandType Type => AtomCommandType.Move;

        public IEnumerable<MoveAtom> Atoms { get; }

        public AtomMoveState MoveState { get; }

        public bool IsCopy { get; }

        public bool IsTransparent { get; }

        public AtomMoveCommand(IEnumerable<MoveItem> atoms, AtomMoveState moveState, bool isCopy, bool isTransparent)
        {
            // The Select is deferred, so the source sequence is re-read and new MoveAtom values
            // are made on each enumeration; Point.Round turns a location of (12.6, 4.2) into (13,
            // 4).
            Atoms = atoms.Select(a => new MoveAtom(a.Atom.UniqueId,
                Point.Round(a.CurPageScreenRect.Location)));
            MoveState = moveState;
            IsCopy = isCopy;
            IsTransparent = isTransparent;
        }

        public AtomMoveCommand(IEnumerable<string> atomIds, AtomMoveState moveState, bool isCopy, bool isTransparent)
        {
            // Atoms built from bare ids carry a null location.
            Atoms = atomIds.Select(id => new MoveAtom(id, null));
            MoveState = moveState;
            IsCopy = isCopy;
            IsTransparent = isTransparent;
        }

        public IEnumerable<string> GetAffectedAtomsIds()
        {
            return Atoms?.Select(a => a.Id) ?? Enumerable.Empty<string>();
        }
    }
}
