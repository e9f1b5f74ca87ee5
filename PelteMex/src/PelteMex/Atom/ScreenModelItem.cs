/*
 * Holds one selectable screen region tied to an atom, with its bounds, identifier, audio cue and
 * flags. Setting Highlighted or PendingSelectionPercentage pushes the change to the display
 * through a helper that is fetched from ScreenModelHelperFactory.Create() on each call.
 */
using System;
using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Atom
{
	/// <summary>
	/// An item of the screen model, bound to an atom or an area of it.
	/// </summary>
	public class ScreenModelItem : IScreenModelItem
	{
		private bool _highlighted;
		private int _PendingSelectionPercentage;

		#region Properties


		public ScreenModelItemFlags Flags { get; set; }

		public Atom TargetAtom { get; set; }
		public bool IsTargetInsideAtom { get; set; }

		public Rectangle BoundingBox { get; set; }

		public int Identifier { get; set; }

		public string AudioCue { get; set; }

		public HighlightStyle HighlightStyle { get; set; } = HighlightStyle.Outline;

		public bool Highlighted
		{
			get { return _highlighted; }

			set
			{
				_highlighted = value;
				// For a whole item, both highlighting and unhighlighting go through
				// HighlightScreenModelItem with its style, color and zoom. For an area inside the
				// atom, only turning the highlight on draws anything, and setting false makes no
				// helper call.
				if (IsTargetInsideAtom == false)
				{
					ScreenModelHelperFactory.Create().HighlightScreenModelItem(this, _highlighted, this.HighlightStyle, this.HighlightColor, this.Zoomed);
				}
				else
				{
					if (_highlighted == true)
					{
						ScreenModelHelperFactory.Create().HighlightArbitraryScreenArea(BoundingBox, this.HighlightColor, false);
					}
				}
			}
		}

		public Color HighlightColor { get; set; }

		public bool Zoomed { get; set; }

		public int PendingSelectionPercentage
		{
			get { return _PendingSelectionPercentage; }
			set
			{
				// The old value is kept so that the helper is called only when the value changes
				// after clamping to 0..100. For example, from 100, setting 150 clamps back to 100
				// and nothing is redrawn.
				int holdPct = _PendingSelectionPercentage;
				_PendingSelectionPercentage = value;

				if (_PendingSelectionPercentage < 0)
				{
					_PendingSelectionPercentage = 0;
				}
				if (_PendingSelectionPercentage > 100)
				{
					_PendingSelectionPercentage = 100;
				}

				if (holdPct != _PendingSelectionPercentage)
				{
					ScreenModelHelperFactory.Create().ShowPendingSelection(this, (ushort)_PendingSelectionPercentage, this.HighlightColor);
				}
			}
		}

		public string ExternalId { get { return this.TargetAtom?.UniqueId; } }

		public bool IsInjected
		{
			get { return false; }
		}
		#endregion
		/// <summary>
		/// Uses the atom's ScreenRect as the bounds, with identifier 0 and no audio cue.
		/// </summary>
		public ScreenModelItem(Atom atom, ScreenModelItemFlags flags)
			: this(atom, atom.ScreenRect, 0, null, flags)
		{
		}
		public ScreenModelItem(Atom atom, Rectangle rect, ScreenModelItemFlags flags)
			: this(atom, rect, 0, null, flags)
		{
		}
		public ScreenModelItem(Atom atom, Rectangle rect, int identifier, string audioCue, ScreenModelItemFlags flags, bool isTargetInsideAtom = false)
		{
			TargetAtom = atom;
			BoundingBox = rect;
			Identifier = identifier;
			AudioCue = audioCue;
			Flags = flags;
			IsTargetInsideAtom = isTargetInsideAtom;
		}

		public void DoExternalSelection()
		{
		}
	}
}
