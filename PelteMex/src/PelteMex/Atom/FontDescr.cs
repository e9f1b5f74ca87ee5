/*
 * Describes a font by face name, point size and a set of style flags, with value equality and a
 * "name;size;style" text form. Property setters ignore assignments that change nothing and call
 * ClearFont before storing a new value. The constructor goes through InitValues, which writes the
 * fields directly. SafelyParse reads the text form back, using defaults for a missing or invalid
 * size and style. The style helpers read and toggle flags through Style.
 */
using System;
using System.Drawing;
using System.Globalization;
using Common.Base.DataTypes;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// Description of a font
    /// </summary>
    public class FontDescr : IEquatable<FontDescr>
    {
        /// <summary>
        /// Font name
        /// </summary>
        private string _name;
        /// <summary>
        /// Point size
        /// </summary>
        private float _ptSize;
        /// <summary>
        /// Style
        /// </summary>
        private AtomFontStyle _style;

        /// <summary>
        /// Returns the font name.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // The comparison ignores case under the current culture, so assigning "arial" over
                // "Arial" keeps the old spelling, whereas Equals compares names exactly.
                if (string.Equals(_name, value, StringComparison.CurrentCultureIgnoreCase)) return;
                ClearFont();
                _name = value;
            }
        }

        /// <summary>
        /// Returns the point size.
        /// </summary>
        public float PtSize
        {
            get => _ptSize;
            set
            {
                if (_ptSize == value) return;
                ClearFont();
                _ptSize = value;
            }
        }

        /// <summary>
        /// Returns the style.
        /// </summary>
        public AtomFontStyle Style
        {
            get => _style;
            set
            {
                if (_style == value) return;
                ClearFont();
                _style = value;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FontDescr()
        {
        }

        /// <summary>
        /// Create a font description from passed parameters.
        /// </summary>
        /// <param name="face"></param>
        /// <param name="sz"></param>
        /// <param name="fontStyle"></param>
        public FontDescr(string face, float sz, AtomFontStyle fontStyle)
        {
            InitValues(face, sz, fontStyle);
        }

        /// <summary>
        /// Initialize the font description from passed parameters.
        /// </summary>
        /// <param name="face"></param>
        /// <param name="sz"></param>
        /// <param name="fontStyle"></param>
        private void InitValues(string face, float sz, AtomFontStyle fontStyle)
        {
            _name = face;
            _ptSize = sz;
            _style = fontStyle;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~FontDescr()
        {
            ClearFont();
        }

        /// <summary>
        /// Clear the object of a windows font.
        /// </summary>
        private void ClearFont()
        {
        }

        public void ResetFont()
        {
        }

        public override string ToString()
        {
            // The invariant culture writes a decimal point in every locale, so 10.5 becomes
            // "10.5", which matches the invariant parse in SafelyParse.
            return _name + ";" + _ptSize.ToString(CultureInfo.InvariantCulture) + ";" + _style;
        }

        public static FontDescr SafelyParse(string value, string defaultFont = "Veranda")
        {
            // A null value throws here. Split always yields at least one element, so the first
            // segment becomes the name even when it is empty.
            var vs = value.Split(';');
            var name = vs.Length > 0 ? vs[0] : defaultFont;
            float ptSize;
            // Size falls back to 10 when it is absent, not a number, or below 2. For example,
            // "Arial" and "Arial;1.5" both get 10, while "Arial;12" gets 12.
            if (vs.Length < 2 || !float.TryParse(vs[1], NumberStyles.Number, CultureInfo.InvariantCulture,
                out ptSize) || ptSize < 2)
                ptSize = 10.0f;

            AtomFontStyle style;
            if (vs.Length < 3)
                style = AtomFontStyle.Regular;
            else
            {
                style = AtomFontStyle.Regular;
                var fs = vs[2].Split(',');
                // Each comma-separated piece is trimmed, converted through TextConverter.Enum with
                // Regular as its fallback, and ORed into the result.
                foreach (var f in fs)
                {
                    var tr = f.Trim();
                    style |= (AtomFontStyle)TextConverter.Enum(typeof(AtomFontStyle), tr, AtomFontStyle.Regular);
                }
            }

            return new FontDescr(name, ptSize, style);
        }

        public bool GetStyleAttribute(AtomFontStyle qStyle)
        {
            // Returns false whenever the style is Regular; otherwise returns true only when every
            // bit of qStyle is set.
            return _style != AtomFontStyle.Regular && (Style & qStyle) == qStyle;
        }

        // Toggle the style applied to this instance.
        // <param name="attr">Property to modify.</param>
        // <param name="isOn">Flag indicating a property setting.</param>
        public void SetStyleAttribute(AtomFontStyle attr, bool isOn)
        {
            var qfStyle = Style;
            if (isOn)
            {
                // Turning a flag on from Regular replaces the style with attr instead of ORing it
                // in. Turning off a flag that makes up the whole style resets the style to
                // Regular; otherwise only that flag's bits are cleared.
                if (qfStyle == AtomFontStyle.Regular)
                    qfStyle = attr;
                else
                    qfStyle |= attr;
            }
            else if (qfStyle == attr)
                qfStyle = AtomFontStyle.Regular;
            else
                qfStyle &= ~attr;

            // Assigning through Style applies the setter's unchanged-value check and its ClearFont
            // call.
            Style = qfStyle;
        }

        public bool Equals(FontDescr other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(_name, other._name) && _ptSize.Equals(other._ptSize) && _style == other._style;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((FontDescr)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal descriptions hash
            // alike. The hash changes when Name, PtSize or Style is set to a new value.
            return ((_name != null ? _name.GetHashCode() : 0) * 397 ^ _ptSize.GetHashCode()) * 397 ^ (int)_style;
        }
    }
}
