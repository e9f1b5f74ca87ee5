/*
 * Works out how a themed object is drawn, layer by layer. Each of its twelve values is this prop's
 * own set value, else the parent prop's, else a fixed default, and palette colours become real
 * colours through the theme. Property setters and the Theme and Parent setters all end in
 * UpdateCurVal, which recomputes the current values of this prop only. The Get* calls let a caller
 * lay one more override prop on top without changing either prop. Derived classes hear of changes
 * from setters and Copy through OnPropValChanged.
 */
using System;
using System.Drawing;
using Common.Base.DataTypes;

namespace PelteMex.Themes
{
    /// <summary>
    /// The looks of a themed object: shape, fill, border and font. Each value is either set here or
    /// taken from the parent prop (a subclass's or a class's defaults); a prop with no parent falls
    /// back to fixed defaults. Palette colours are looked up in the prop's theme.
    /// </summary>
    public class ThemeProp : ICloneable
    {
        /// <summary>
        /// Used by UpdateCurVal to turn palette colour indices into colours.
        /// </summary>
        protected ITheme _theme;
        /// <summary>
        /// May be null; then the fixed defaults below fill every value this prop does not set.
        /// </summary>
        protected ThemeProp _parent;

        /// <summary>
        /// These starting refs carry the fixed defaults: a white rectangle with no gradient, a
        /// solid black border of width 1, and black regular Verdana text of size 10 on a
        /// transparent background.
        /// </summary>
        protected ThemeEnumRef<ShapeType> _Shape = new ThemeEnumRef<ShapeType>(null, ShapeType.Rectangle);
        protected ThemeColorRef _BgColor = new ThemeColorRef(null, null, 0, Color.White);
        protected ThemeEnumRef<ThemeGradient> _BgGradient = new ThemeEnumRef<ThemeGradient>(null, ThemeGradient.None);
        protected ThemeColorRef _BgGradientColor = new ThemeColorRef(null, null, 0, Color.White);
        protected ThemeColorRef _BorderColor = new ThemeColorRef(null, null, 0, Color.Black);
        protected ThemeIntRef _BorderWidth = new ThemeIntRef(null, 1);
        protected ThemeEnumRef<ThemeLineStyle> _BorderStyle = new ThemeEnumRef<ThemeLineStyle>(null, ThemeLineStyle.Solid);
        protected ThemeColorRef _fontColor = new ThemeColorRef(null, null, 0, Color.Black);
        protected ThemeColorRef _fontBgColor = new ThemeColorRef(null, null, 0, Color.Transparent);
        protected ThemeIntRef _fontSize = new ThemeIntRef(null, 10);
        protected ThemeStringRef _fontFamily = new ThemeStringRef(null, "Verdana");
        protected ThemeEnumRef<AtomFontStyle> _fontStyle = new ThemeEnumRef<AtomFontStyle>(null, AtomFontStyle.Regular);

        /// <summary>
        /// UpdateCurVal runs at once so that current values are valid before the first Get* call.
        /// </summary>
        public ThemeProp(ITheme theme, ThemeProp parent = null)
        {
            _theme = theme;
            _parent = parent;
            UpdateCurVal();
        }

        public ITheme Theme
        {
            get { return _theme; }
            set
            {
                _theme = value;
                // Palette colours depend on the theme, so every current value is worked out again.
                UpdateCurVal();
            }
        }

        /// <summary>
        /// The prop whose values this one takes where it sets none.
        /// </summary>
        public ThemeProp Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                // Recomputing pulls in the new parent's values for every unset entry; with null
                // the fixed defaults come back.
                UpdateCurVal();
            }
        }

        public ThemeEnumRef<ShapeType> Shape
        {
            get { return _Shape; }
            // Only the incoming ref's set value is taken, and its current value is recomputed by
            // Changed. A ref with no set value therefore clears this prop's own shape, so the
            // shape follows the parent again. The other non-colour setters work the same way.
            set { _Shape.Reset(); _Shape.SetVal = value.SetVal; Changed(); }
        }

        public ThemeColorRef BgColor
        {
            get { return _BgColor; }
            // Colours go through SetColor, which copies the direct colour, the palette index and
            // the sub-index together.
            set { SetColor(ref _BgColor, value); }
        }

        public ThemeEnumRef<ThemeGradient> BgGradient
        {
            get { return _BgGradient; }
            set { _BgGradient.Reset(); _BgGradient.SetVal = value.SetVal; Changed(); }
        }

        public ThemeColorRef BgGradientColor
        {
            get { return _BgGradientColor; }
            set { SetColor(ref _BgGradientColor, value); }
        }

        public ThemeColorRef BorderColor
        {
            get { return _BorderColor; }
            set { SetColor(ref _BorderColor, value); }
        }

        public ThemeIntRef BorderWidth
        {
            get { return _BorderWidth; }
            set { _BorderWidth.Reset(); _BorderWidth.SetVal = value.SetVal; Changed(); }
        }

        public ThemeEnumRef<ThemeLineStyle> BorderStyle
        {
            get { return _BorderStyle; }
            set { _BorderStyle.Reset(); _BorderStyle.SetVal = value.SetVal; Changed(); }
        }

        public ThemeColorRef FontColor
        {
            get { return _fontColor; }
            set { SetColor(ref _fontColor, value); }
        }

        public ThemeColorRef FontBgColor
        {
            get { return _fontBgColor; }
            set { SetColor(ref _fontBgColor, value); }
        }

        public ThemeIntRef FontSize
        {
            get { return _fontSize; }
            set { _fontSize.Reset(); _fontSize.SetVal = value.SetVal; Changed(); }
        }

        public ThemeStringRef FontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily.Reset(); _fontFamily.SetVal = value.SetVal; Changed(); }
        }

        public ThemeEnumRef<AtomFontStyle> FontStyle
        {
            get { return _fontStyle; }
            set { _fontStyle.Reset(); _fontStyle.SetVal = value.SetVal; Changed(); }
        }

        // The Get* calls answer with the override's value where the override sets one, else with
        // this prop's current value.
        public ShapeType GetShape(ThemeProp overrideProps)
        {
            // Non-colour values count as overridden when the override's SetVal is non-null; the
            // override's CurVal is returned, as worked out in the override's own UpdateCurVal.
            return overrideProps != null && overrideProps._Shape.SetVal != null ? overrideProps._Shape.CurVal : _Shape.CurVal;
        }

        public Color GetBgColor(ThemeProp overrideProps)
        {
            // Colours use IsSet instead of SetVal, because a colour may be given either directly
            // or by palette index.
            return overrideProps != null && IsSet(overrideProps._BgColor) ? overrideProps._BgColor.CurVal : _BgColor.CurVal;
        }

        public ThemeGradient GetBgGradient(ThemeProp overrideProps)
        {
            return overrideProps != null && overrideProps._BgGradient.SetVal != null ? overrideProps._BgGradient.CurVal : _BgGradient.CurVal;
        }

        public Color GetBgGradientColor(ThemeProp overrideProps)
        {
            return overrideProps != null && IsSet(overrideProps._BgGradientColor) ? overrideProps._BgGradientColor.CurVal : _BgGradientColor.CurVal;
        }

        public Color GetBorderColor(ThemeProp overrideProps)
        {
            return overrideProps != null && IsSet(overrideProps._BorderColor) ? overrideProps._BorderColor.CurVal : _BorderColor.CurVal;
        }

        public int GetBorderWidth(ThemeProp overrideProps)
        {
            return overrideProps != null && overrideProps._BorderWidth.SetVal != null ? overrideProps._BorderWidth.CurVal : _BorderWidth.CurVal;
        }

        public ThemeLineStyle GetBorderStyle(ThemeProp overrideProps)
        {
            return overrideProps != null && overrideProps._BorderStyle.SetVal != null ? overrideProps._BorderStyle.CurVal : _BorderStyle.CurVal;
        }

        public Color GetFontColor(ThemeProp overrideProps)
        {
            return overrideProps != null && IsSet(overrideProps._fontColor) ? overrideProps._fontColor.CurVal : _fontColor.CurVal;
        }

        public Color GetFontBgColor(ThemeProp overrideProps)
        {
            return overrideProps != null && IsSet(overrideProps._fontBgColor) ? overrideProps._fontBgColor.CurVal : _fontBgColor.CurVal;
        }

        public int GetFontSize(ThemeProp overrideProps)
        {
            // Example: with an override whose font size is set to 14, the answer is 14; if its
            // size is unset, this prop's current value, say 10, wins, whatever the override's own
            // current value is.
            return overrideProps != null && overrideProps._fontSize.SetVal != null ? overrideProps._fontSize.CurVal : _fontSize.CurVal;
        }

        public string GetFontFamily(ThemeProp overrideProps)
        {
            return overrideProps != null && overrideProps._fontFamily.SetVal != null ? overrideProps._fontFamily.CurVal : _fontFamily.CurVal;
        }

        public AtomFontStyle GetFontStyle(ThemeProp overrideProps)
        {
            return overrideProps != null && overrideProps._fontStyle.SetVal != null ? overrideProps._fontStyle.CurVal : _fontStyle.CurVal;
        }

        /// <summary>
        /// Works out every current value again: set values first, then the parent's, then the
        /// defaults.
        /// </summary>
        public void UpdateCurVal()
        {
            // Nothing here reaches props that have this one as parent; each of them needs its own
            // UpdateCurVal after a change here.
            ThemeProp p = _parent;
            _Shape.UpdateCurVal(p == null ? null : p._Shape);
            // Colour refs also take the theme, so that a palette index can be turned into a
            // colour.
            _BgColor.UpdateCurVal(_theme, p == null ? null : p._BgColor);
            _BgGradient.UpdateCurVal(p == null ? null : p._BgGradient);
            _BgGradientColor.UpdateCurVal(_theme, p == null ? null : p._BgGradientColor);
            _BorderColor.UpdateCurVal(_theme, p == null ? null : p._BorderColor);
            _BorderWidth.UpdateCurVal(p == null ? null : p._BorderWidth);
            _BorderStyle.UpdateCurVal(p == null ? null : p._BorderStyle);
            _fontColor.UpdateCurVal(_theme, p == null ? null : p._fontColor);
            _fontBgColor.UpdateCurVal(_theme, p == null ? null : p._fontBgColor);
            _fontSize.UpdateCurVal(p == null ? null : p._fontSize);
            // The explicit nullable type lets null and the parent's string ref share one type in
            // the conditional.
            _fontFamily.UpdateCurVal(p == null ? (ThemeStringRef?)null : p._fontFamily);
            _fontStyle.UpdateCurVal(p == null ? null : p._fontStyle);
        }

        /// <summary>
        /// Clears every set value, so all of them come from the parent or the defaults again.
        /// </summary>
        public void Reset()
        {
            _Shape.Reset();
            _BgColor.Reset();
            _BgGradient.Reset();
            _BgGradientColor.Reset();
            _BorderColor.Reset();
            _BorderWidth.Reset();
            _BorderStyle.Reset();
            _fontColor.Reset();
            _fontBgColor.Reset();
            _fontSize.Reset();
            _fontFamily.Reset();
            _fontStyle.Reset();
            // Without this, the cleared refs would keep stale current values; OnPropValChanged is
            // not called here.
            UpdateCurVal();
        }

        /// <summary>
        /// Takes the source's set and current values; the theme and the parent stay this prop's.
        /// </summary>
        public void Copy(ThemeProp source)
        {
            _Shape.Copy(source._Shape);
            _BgColor.Copy(source._BgColor);
            _BgGradient.Copy(source._BgGradient);
            _BgGradientColor.Copy(source._BgGradientColor);
            _BorderColor.Copy(source._BorderColor);
            _BorderWidth.Copy(source._BorderWidth);
            _BorderStyle.Copy(source._BorderStyle);
            _fontColor.Copy(source._fontColor);
            _fontBgColor.Copy(source._fontBgColor);
            _fontSize.Copy(source._fontSize);
            _fontFamily.Copy(source._fontFamily);
            _fontStyle.Copy(source._fontStyle);
            // No UpdateCurVal follows, so the copied current values stay as the source resolved
            // them, against the source's theme and parent, until this prop is next recomputed.
            OnPropValChanged();
        }

        /// <summary>
        /// A plain prop with the same theme, parent and values; it tells no owner of its changes.
        /// </summary>
        public object Clone()
        {
            // The constructor's UpdateCurVal runs first, and then Copy overwrites the values it
            // worked out.
            ThemeProp clone = new ThemeProp(_theme, _parent);
            clone.Copy(this);
            return clone;
        }

        /// <summary>
        /// Hook for derived classes, called after a setter's recompute and after Copy.
        /// </summary>
        protected virtual void OnPropValChanged()
        {
        }

        static bool IsSet(ThemeColorRef clrRef)
        {
            // ColorSubIdx alone does not make a colour count as set.
            return clrRef.Color != null || clrRef.ColorIdx != null;
        }

        void SetColor(ref ThemeColorRef field, ThemeColorRef value)
        {
            // Reset first, so nothing of the old colour survives; a value with neither Color nor
            // ColorIdx thus puts the colour back to the parent's or the default.
            field.Reset();
            field.Color = value.Color;
            field.ColorIdx = value.ColorIdx;
            field.ColorSubIdx = value.ColorSubIdx;
            Changed();
        }

        void Changed()
        {
            // Recompute before notifying, so that a listener reading CurVal sees the new value.
            UpdateCurVal();
            OnPropValChanged();
        }
    }
}
