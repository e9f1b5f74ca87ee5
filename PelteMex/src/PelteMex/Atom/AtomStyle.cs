/*
 * Describes optional text and theme overrides for an atom, and manages an atom's image as three
 * symbol slots indexed by AtomImageType. A control state is mapped to a slot, falling back to slot
 * 0. That slot's bitmap is built lazily for the requested size and integer scale, then cached
 * until the symbol, wrap mode or scale changes. Slots round-trip through XML with Load and Save,
 * can be deep-cloned, and are disposed with the image.
 */
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Themes;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using ProjectSys;

namespace PelteMex.Atom
{
    public class AtomStyle
    {
        // If these properties are null, the atom will use the value from the context.
        public SmartSymLayout? SymLayout;
        public FontDescr Font;
        public Color? TextColor;
        public Color? TextBackgroundColor;
        public HorizontalJust? HorzJust;
        public VerticalJust? VertJust;
        public ThemeClassType? ThemeClass;
        public ThemeSubClassId? ThemeSubClassId;
        public ThemeProp ThemeProp;
    }

    /// <summary>
    /// Each of the three slots pairs a SymbolReference with a valid flag. A false flag makes
    /// GetSymbolRefForState rebuild that slot's bitmap on its next request.
    /// </summary>
    public class AtomImage : IDisposable
    {
        #region Image styles support

        public const string XmlNode_Root = "atomimg";
        const string XmlNode_Wrap = "wrap";

        const string XmlAttr_Version = "version";
        const string Xml_Version = "1.1";

        SymbolReference[] _symRef;
        bool[] _isValid;
        AtomImageWrap _wrap = AtomImageWrap.Stretch;
        /// <summary>
        /// One scale pair is kept for all slots: the integer scale of the last bitmap built,
        /// compared against each new request.
        /// </summary>
        int _curScaleX = 1;
        int _curScaleY = 1;

        /// <summary>
        /// Hover and pressed variants, including indeterminate ones, pick their own slot, and every
        /// other state picks 0. Returns -1 only when the chosen slot and slot 0 are both empty, so
        /// a negative index means no image.
        /// </summary>
        int GetStateIndex(ControlState state)
        {
            int index = 0;
            switch (state)
            {
                case ControlState.Hover:
                case ControlState.HoverIndeterminate:
                    index = (int)AtomImageType.Hover;
                    break;
                case ControlState.Pressed:
                case ControlState.PressedIndeterminate:
                    index = (int)AtomImageType.Pressed;
                    break;
            }

            // Return 'normal' image if state image is missing.
            if (_symRef[index] == null)
            {
                if (index != 0)
                {
                    index = 0;
                    if (_symRef[index] == null)
                        return -1;
                }
                else
                    return -1;
            }

            return index;
        }

        public AtomImageWrap ImageWrap
        {
            get { return _wrap; }
            set
            {
                _wrap = value;

                // Wrap decides whether bitmaps follow the target rectangle or the native symbol
                // size, so every cached bitmap goes stale.
                for (int i = 0; i < 3; ++i)
                    _isValid[i] = false;
            }
        }

        public bool HasStateImage(ControlState state)
        {
            return GetStateIndex(state) >= 0;
        }

        public SymbolReference GetSymbolRef(AtomImageType type)
        {
            // Types numbered 3 or higher have no slot and yield null instead of an index error.
            if ((int)type >= 3)
                return null;

            return _symRef[(int)type];
        }

        /// <summary>
        /// Rebuilds the bitmap when the slot is stale or the integer scale differs from the last
        /// build, and sets imageChanged when it does. With Stretch and a 40x20 rect, if
        /// GetOptimalImageScale yields 2 and 2, the bitmap is 80x40. With any other wrap the scale
        /// stays 1 and the symbol's native size is used, ignoring rect.
        /// </summary>
        public SymbolReference GetSymbolRefForState(Rectangle rect, float scaleX, float scaleY, ControlState state, out bool imageChanged)
        {
            imageChanged = false;

            int index = GetStateIndex(state);
            if (index < 0)
                return null;

            int iScaleX = 1, iScaleY = 1;
            if (ImageWrap == AtomImageWrap.Stretch)
                Atom.GetOptimalImageScale(scaleX, scaleY, out iScaleX, out iScaleY, true);

            if (!_isValid[index] || iScaleX != _curScaleX || iScaleY != _curScaleY)
            {
                int width = rect.Width;
                int height = rect.Height;

                if (ImageWrap != AtomImageWrap.Stretch)
                {
                    width = _symRef[index].NativeWidth;
                    height = _symRef[index].NativeHeight;
                }

                // This is probably creating a very inefficient bitmap.
                // This blocks randomly when mipmapping, so generate native bitmap instead.
                _symRef[index].InitBitmap(width * iScaleX, height * iScaleY, ImgSizeFlags.Fit, null);

                _isValid[index] = true;
                _curScaleX = iScaleX;
                _curScaleY = iScaleY;
                imageChanged = true;
            }

            return _symRef[index];
        }

        public bool SetSymbolRef(AtomImageType type, SymbolReference symRef)
        {
            if ((int)type >= 3)
                return false;

            // Assigning the reference already held keeps the cached bitmap. A different one, null
            // included, marks the slot stale.
            if (symRef != _symRef[(int)type])
            {
                _symRef[(int)type] = symRef;
                _isValid[(int)type] = false;
            }

            return true;
        }
        #endregion

        public AtomImage()
        {
            _symRef = new SymbolReference[3];
            _isValid = new bool[3];
        }

        public AtomImage(string symId, MpsMediaCacheManager mediaMngr)
            : this()
        {
            SetSymbol(symId, AtomImageType.Normal, mediaMngr);
        }

        public AtomImage(string symId, string pressedSymId, MpsMediaCacheManager mediaMngr)
            : this()
        {
            SetSymbol(symId, AtomImageType.Normal, mediaMngr);
            SetSymbol(pressedSymId, AtomImageType.Pressed, mediaMngr);
        }

        public AtomImage(XPathNavigator node, MpsMediaCacheManager mediaMngr)
            : this()
        {
            Load(node, mediaMngr);
        }

        public void SetSymbol(string symId, AtomImageType type, MpsMediaCacheManager mediaMngr)
        {
            SetSymbolRef(type, new SymbolReference(symId, 0, mediaMngr));
        }

        public string GetSymbolId(AtomImageType type)
        {
            if ((int)type >= 3)
                return null;

            if (_symRef[(int)type] == null)
                return null;

            return _symRef[(int)type].Identifier;
        }

        /// <summary>
        /// Each symbol reference is cloned and stored through SetSymbolRef, so the clone's bitmaps
        /// are built on first use. The wrap is copied straight to the field.
        /// </summary>
        public AtomImage Clone()
        {
            AtomImage clone = new AtomImage();
            clone._wrap = _wrap;

            for (int t = 0; t < 3; ++t)
                clone.SetSymbolRef((AtomImageType)t, _symRef[t] != null ? _symRef[t].Clone() : null);

            return clone;
        }

        // Load from xml node.
        public bool Load(XPathNavigator node, MpsMediaCacheManager mediaMngr)
        {
            // Clears the slots and their valid flags, and leaves the wrap as it was when the
            // node has no wrap element.
            for (int i = 0; i < 3; ++i)
            {
                _symRef[i] = null;
                _isValid[i] = false;
            }

            // A wrap element sets the wrap from its value attribute, with AtomImageWrap.Actual
            // passed as the default. An element named symRef plus a type name fills that slot,
            // e.g. symRefPressed, matched case-insensitively as Save writes it. Other elements are
            // skipped.
            XPathNodeIterator nodeIter = node.SelectChildren(XPathNodeType.Element);
            while (nodeIter.MoveNext())
            {
                XPathNavigator child = nodeIter.Current;

                string n = child.Name;
                string val = child.GetAttribute("value", string.Empty);

                if (string.Equals(n, XmlNode_Wrap, StringComparison.OrdinalIgnoreCase))
                {
                    _wrap = (AtomImageWrap)TextConverter.Enum(typeof(AtomImageWrap), val, AtomImageWrap.Actual);
                }
                else
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        if (string.Equals(n, String.Format("symRef{0}", ((AtomImageType)i).ToString()), StringComparison.OrdinalIgnoreCase))
                        {
                            _symRef[i] = new SymbolReference(nodeIter.Current, mediaMngr);
                            break;
                        }
                    }
                }
            }

            // No path returns false.
            return true;
        }

        public void Save(XmlWriter writer, string nodeName)
        {
            // A null or empty nodeName falls back to the atomimg root name. The version attribute
            // and wrap are always written, and only filled slots are saved.
            writer.WriteStartElement(!string.IsNullOrEmpty(nodeName) ? nodeName : XmlNode_Root);
            writer.WriteAttributeString(XmlAttr_Version, Xml_Version);

            Atom.WriteXmlValue(writer, XmlNode_Wrap, _wrap.ToString());
            for (int i = 0; i < 3; ++i)
            {
                if (_symRef[i] != null)
                    _symRef[i].Save(writer, String.Format("symRef{0}", ((AtomImageType)i).ToString()));
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Adds one media reference under refPath for each filled slot, using that slot's symbol
        /// id.
        /// </summary>
        public virtual void IncrementReferences(MpsContext context, string refPath)
        {
            for (int i = 0; i < 3; ++i)
            {
                if (_symRef[i] != null)
                    context.MediaManager.AddReference(GetSymbolId((AtomImageType)i), refPath);
            }
        }

        #region IDisposable
        public void Dispose()
        {
            // Disposes only filled slots, and the array keeps the disposed references.
            foreach (var symRef in _symRef.Where(s => s != null))
                symRef.Dispose();
        }
        #endregion
    }
}
