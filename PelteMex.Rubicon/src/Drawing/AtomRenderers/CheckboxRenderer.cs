/*
 * Renders a Checkbox or radio button into a CheckboxRenderData from theme parts. A background
 * state and a separate symbol state are derived from the atom's State, its check mark and its
 * Disabled flag. The symbol is drawn as an optional frame plus either the theme check graphic or
 * the atom's own bitmap when SymbolRef is set. Radio buttons use different theme parts for the
 * frame and the check.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Themes;
using JetBrains.Annotations;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    [UsedImplicitly]
    internal class CheckboxRenderer : AtomOpenRenderer<Checkbox>
    {
        private readonly Checkbox _atom;

        public CheckboxRenderer(Checkbox atom) : base(atom)
        {
            _atom = atom;
        }
        

        protected override void OnDraw(AtomDC dc)
        {
            var renderData = new CheckboxRenderData();

            _atom.UncheckOthersIfNeeded();

			ControlState state = _atom.State;
			// A checked box shows its background in the Hover look unless it is pressed. For
			// example, checked and Normal draws Hover, checked and Pressed stays Pressed, and
			// Disabled overrides both.
			if (_atom.IsChecked && _atom.State != ControlState.Pressed)
				state = ControlState.Hover;
            renderData.Background = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper,
                ThemeParts.Background,
                _atom.LocalRect,
                _atom.Disabled ? ControlState.Disabled : state);

            if (_atom.SymbolVisible)
            {
				ControlState symbolState = _atom.State;

				// Example: checked and Hover gives ActivatedHover; checked and disabled gives
				// ActivatedDisabled whatever the pointer state; unchecked and disabled gives
				// Disabled; unchecked and enabled keeps State unchanged.
				if (_atom.IsChecked)
				{
					if (symbolState == ControlState.Normal)
						symbolState = ControlState.Activated;   // Use an activated symbol
					else if (symbolState == ControlState.Pressed)
						symbolState = ControlState.ActivatedPressed;    // Use a special checked pressed symbol
					else if (symbolState == ControlState.Hover)
						symbolState = ControlState.ActivatedHover;   // Use a special checked hover symbol

					if (_atom.Disabled)
						symbolState = ControlState.ActivatedDisabled; // Use a special checked symbol for disabled
				}
				else if (_atom.Disabled)
					symbolState = ControlState.Disabled;    // If we're not checked, but we are disabled, use the disabled symbol

				if (_atom.ShowFrame)
				{
					renderData.Frame = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper,
						_atom.CheckboxType == CheckboxType.Radio
							? ThemeParts.SmsHotspotGraphic
							: ThemeParts.CheckSymPlacementAtom, _atom.SymFrameRect, symbolState);
					renderData.FrameRect = _atom.SymFrameRect;
				}

				if (_atom.SymbolRef == null)
				{
					renderData.Check = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper,
						_atom.CheckboxType == CheckboxType.Radio
							? ThemeParts.Icon
							: ThemeParts.CheckBoxGraphic, _atom.SymImageRect, symbolState);
					renderData.CheckRect = _atom.SymImageRect;
				}
				else
				{
					// The check box's own symbol is sent whole, and only when the front end lacks it.
					bool changed = !dc.HasBeenRendered(_atom);
					// The rectangle is sent every time; when the symbol was already rendered,
					// ImageSrc is null and ImageChanged is false.
					renderData.Image = new ImageDrawShape { ImageChanged = changed, ImageSrc = changed ? _atom.SymbolRef.CurBitmap : null, Rect = _atom.SymImageRect };
				}
            }

            CompleteDraw(dc, renderData);
        }
    }
}
