/*
 * Renders a Button: OnDraw fills a ButtonRenderData and hands it to the base CompleteDraw. Grid
 * lines are added whenever AtomOpenHelper asks for them. The background comes from the background
 * image when it has an image for the current state, otherwise from the theme helper. Child
 * clipping also goes through the theme helper when one is set.
 */
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.Helpers;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    public class ButtonRenderer : AtomOpenRenderer<Button>
    {
        private readonly Button _atom;
        private readonly AtomBackgroundImageRenderer _backgroundRenderer = new AtomBackgroundImageRenderer();

        public ButtonRenderer(Button atom) : base(atom)
        {
            _atom = atom;
        }

        protected override bool SetChildClipping(AtomDC dc)
        {
            return _atom.ThemePropHelper != null
                ? ThemePropHelperRenderer.SetClientClipping(_atom.ThemePropHelper, dc,
                    _atom.LocalMatrix.Clone(),
                    _atom.BoundingBox.Size, _atom.ClientMargin, _atom.ClipContent)
                : base.SetChildClipping(dc);
        }

        protected override void OnDraw(AtomDC dc)
        {
            var renderData = new ButtonRenderData();
            if (AtomOpenHelper.ShouldDrawGridLines(_atom, dc))
            {
                renderData.GridLines = AtomOpenHelper.DrawGridLines(_atom);
            }

            // Example: a disabled button with a theme helper and no matching state image draws its
            // theme background in Disabled state, whatever its own State. With neither source, no
            // background is sent.
            if (_atom.BackgroundAtomImage != null && _atom.BackgroundAtomImage.HasStateImage(_atom.State))
            {
                renderData.BackgroundImage = _backgroundRenderer.Draw(_atom, _atom.State, dc);
            }
            else if (_atom.ThemePropHelper != null)
            {
                renderData.Background = ThemePropHelperRenderer.Draw(_atom.ThemePropHelper, _atom.LocalRect, _atom.Enabled ? _atom.State : ControlState.Disabled);
            }
            CompleteDraw(dc, renderData);
        }
    }
}
