/*
 * Connects a themeable object to one theme class and subclass, and keeps its per-instance
 * overrides in small value structs that are loaded from and saved to XML. ThemePropHelper resolves
 * its subclass through a ThemeSubClassIdRef and attaches itself to that subclass whenever the id
 * or theme changes. It forwards value changes to its IThemeable, except while attaching. Each Ref
 * struct keeps an explicitly set value (null when unset), a default, and a resolved current value
 * that UpdateCurVal fills from the set value, then from the theme or a parent. Save writes only
 * set values, and Load reads them back by element and attribute name.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;

namespace PelteMex.Themes
{
    //*************************************************
    // Theme Prop
    //*************************************************

    /// <summary>
    /// All props can be overridden for individual instances of themeable objects.
    /// "0 return" means to pass the query up to the parent object
    /// </summary>
    public class ThemePropHelper : ThemeProp
    {
        /// <summary>
        /// Name of the element that Save wraps every prop in.
        /// </summary>
        public const string XML_NODE_NAME = "ThemeProp";

        /// <summary>
        /// Child element names shared by Load and Save; Load matches them ignoring case, so
        /// renaming one stops files already written from reading back.
        /// </summary>
        const string keySubClassId = "Id";
        const string keyShape = "Shape";
        const string keyBgColor = "BgClr";
        const string keyBgGradient = "BgGrad";
        const string keyBgGradientColor = "BgGradClr";
        const string keyBorderColor = "BorderClr";
        const string keyBorderWidth = "BorderW";
        const string keyBorderStyle = "BorderStyle";
        const string keyFontColor = "FontClr";
        const string keyFontBgColor = "FontBgClr";
        const string keyFontSize = "FontSz";
        const string keyFontFace = "FontFace";
        const string keyFontStyle = "FontStyle";

        /// <summary>
        /// Receives ThemePropUpdated when a value changes; Copy keeps it and takes the source's
        /// only when this one is null.
        /// </summary>
        IThemeable _themeable;

        /// <summary>
        /// Theme class looked up by _classType from the current theme; GetPartSize falls back to it
        /// when the subclass lacks a part.
        /// </summary>
        IThemeClass _class;
        ThemeClassType _classType;
        ThemeSubClassIdRef _subClassId;
        
        /// <summary>
        /// True only while the subclass's AttachProp runs, so changes made during attaching are not
        /// reported to the themeable.
        /// </summary>
        bool _inAttach;

        /// <summary>
        /// Copies the subclass id and the base values from source, then re-attaches only when the
        /// id actually changed.
        /// </summary>
        public void Copy(ThemePropHelper source)
        {
            _themeable = _themeable ?? source._themeable;
            // ThemeSubClassIdRef is a struct, so this assignment snapshots the old id before Copy
            // overwrites the field.
            ThemeSubClassIdRef curSubClassId = _subClassId;

            _subClassId.Copy(source._subClassId);
            base.Copy(source);

            // All three parts are compared, so changing only SubGroupId from 0 to 1 still counts
            // as a change and attaches again.
            if (curSubClassId.SubClassId.SubClassId != _subClassId.SubClassId.SubClassId ||
                curSubClassId.SubClassId.SubGroupId != _subClassId.SubClassId.SubGroupId ||
                curSubClassId.SubClassId.Group != _subClassId.SubClassId.Group)
                    OnSubClassIdChange();
        }

        public ITheme Theme
        {
            get { return _theme; }
            // The subclass ref re-resolves against the new theme first, so OnSubClassIdChange
            // attaches to the new theme's subclass, and the change is reported last.
            set
            {
                _subClassId.Theme = value;
                base.Theme = value;
                OnSubClassIdChange();
                // Reads _theme rather than value, so it sees whatever base.Theme stored.
                _class = _theme.Classes[_classType];
                OnPropValChanged();
            }
        }

        public ThemeSubClassIdRef SubClassId
        {
            get { return _subClassId; }
            // Only the inner id is taken from value, and this ref keeps its own theme and class
            // type. An id converted from a bare ThemeSubClassId, which has no theme, therefore
            // still resolves against this helper's theme.
            set
            {
                _subClassId.SubClassId = value.SubClassId;
                Reset();
                OnSubClassIdChange();
                OnPropValChanged();
            }
        }

        /// <summary>
        /// The base constructor gets the theme, but _theme is also assigned here before the class
        /// lookup and the subclass ref use it.
        /// </summary>
        public ThemePropHelper(IThemeable themeable, ITheme theme, ThemeClassType classType, ThemeSubClassId subClassId) : base(theme, null)
        {
            _themeable = themeable;
            _theme = theme;
            _classType = classType;
            _class = _theme.Classes[_classType];
            _subClassId = new ThemeSubClassIdRef(theme, _classType, subClassId);
            OnSubClassIdChange();
        }

        public void Load(IXPathNavigable nodeNavigable)
        {
            // Reset runs first because the color, string and int ref Load methods leave a value
            // untouched when its attribute is absent.
            Reset();

            XPathNavigator navigator = nodeNavigable.CreateNavigator();
            XPathNodeIterator curNode = navigator.SelectChildren(XPathNodeType.Element);
            while (curNode.MoveNext())
            {
                XPathNavigator subNode = curNode.Current;

                // Child elements are dispatched by name, ignoring case; elements with any other
                // name are skipped.
                if (subNode.Name.Equals(keySubClassId, StringComparison.OrdinalIgnoreCase))
                    _subClassId.Load(subNode);
                else if (subNode.Name.Equals(keyShape, StringComparison.OrdinalIgnoreCase))
                    _Shape.Load(subNode);
                else if (subNode.Name.Equals(keyBgColor, StringComparison.OrdinalIgnoreCase))
                    _BgColor.Load(subNode);
                else if (subNode.Name.Equals(keyBgGradient, StringComparison.OrdinalIgnoreCase))
                    _BgGradient.Load(subNode);
                else if (subNode.Name.Equals(keyBgGradientColor, StringComparison.OrdinalIgnoreCase))
                    _BgGradientColor.Load(subNode);
                else if (subNode.Name.Equals(keyBorderColor, StringComparison.OrdinalIgnoreCase))
                    _BorderColor.Load(subNode);
                else if (subNode.Name.Equals(keyBorderWidth, StringComparison.OrdinalIgnoreCase))
                    _BorderWidth.Load(subNode);
                else if (subNode.Name.Equals(keyBorderStyle, StringComparison.OrdinalIgnoreCase))
                    _BorderStyle.Load(subNode);
                else if (subNode.Name.Equals(keyFontColor, StringComparison.OrdinalIgnoreCase))
                    _fontColor.Load(subNode);
                else if (subNode.Name.Equals(keyFontBgColor, StringComparison.OrdinalIgnoreCase))
                    _fontBgColor.Load(subNode);
                else if (subNode.Name.Equals(keyFontSize, StringComparison.OrdinalIgnoreCase))
                    _fontSize.Load(subNode);
                else if (subNode.Name.Equals(keyFontFace, StringComparison.OrdinalIgnoreCase))
                    _fontFamily.Load(subNode);
                else if (subNode.Name.Equals(keyFontStyle, StringComparison.OrdinalIgnoreCase))
                    _fontStyle.Load(subNode);
            }

            // The Id element may have changed the subclass, so the prop attaches to whichever
            // subclass is now resolved.
            OnSubClassIdChange();
        }

        public void Save(XmlWriter outputWriter)
        {
            // The subclass id element is always written; each value field writes its own child
            // under its key, which Load matches back.
            outputWriter.WriteStartElement(XML_NODE_NAME);

            _subClassId.Save(outputWriter, keySubClassId);
            _Shape.Save(outputWriter, keyShape);
            _BgColor.Save(outputWriter, keyBgColor);
            _BgGradient.Save(outputWriter, keyBgGradient);
            _BgGradientColor.Save(outputWriter, keyBgGradientColor);
            _BorderColor.Save(outputWriter, keyBorderColor);
            _BorderWidth.Save(outputWriter, keyBorderWidth);
            _BorderStyle.Save(outputWriter, keyBorderStyle);
            _fontColor.Save(outputWriter, keyFontColor);
            _fontBgColor.Save(outputWriter, keyFontBgColor);
            _fontSize.Save(outputWriter, keyFontSize);
            _fontFamily.Save(outputWriter, keyFontFace);
            _fontStyle.Save(outputWriter, keyFontStyle);

            outputWriter.WriteEndElement();
        }

        public TextFormatting GetTextFormatting()
        {
            //---------------------------------------------------------
            // grab the formatting info from the class or subclass
            // the subclass gets a chance to change the text formatting
            //---------------------------------------------------------
            if (_subClassId.SubClass != null)
                return _subClassId.SubClass.GetTextFormatting(this);
            else
                return IThemeHelper.GetTextFormatting(_theme, null, this);
        }

        /// <summary>
        /// The subclass's part wins, then the theme class's part, then 0. For example, with no
        /// subclass and a class whose Parts[2] is set, GetPartSize(2, dim) returns that part's
        /// GetDimension(dim).
        /// </summary>
        public int GetPartSize(int partIdx, ThemePartDimension dim)
        {
            if (_subClassId.SubClass == null && _class == null)
                return 0;

            if (_subClassId.SubClass != null && _subClassId.SubClass.Parts[partIdx] != null)
                return _subClassId.SubClass.GetPartDimension(partIdx, dim);
            else if (_class != null && _class.Parts[partIdx] != null)
                return _class.Parts[partIdx].GetDimension(dim);
            else
                return 0;
        }

        // takes values, but puts them in a subclass
        public void QuickStyle(ShapeType shapeType, Color bgColor, Color borderColor, 
            int borderWidth, ThemeGradient gradient, Color gradientColor)
        {
            // SubClassId is assigned first because its setter calls Reset, which would otherwise
            // run after the values below were set.
            SubClassId = new ThemeSubClassId(ThemeSubClassGroup.Generic, 0, 0);
            Shape = shapeType;
            BgColor = bgColor;
            BorderColor = borderColor;
            BorderWidth = borderWidth;
            BgGradient = gradient;
            BgGradientColor = gradientColor;
        }

        public Rectangle GetRect(ThemeRect rectType, Rectangle rect)
        {
            return GetRect(rectType, ThemeClipContent.Fit, rect);
        }
        /// <summary>
        /// Returns rect unchanged unless a subclass is resolved and clipContent is Fit; the shorter
        /// overload passes Fit.
        /// </summary>
        public Rectangle GetRect(ThemeRect rectType, ThemeClipContent clipContent, Rectangle rect)
        {
            if (SubClassId.SubClass == null)
                return rect;

            // only adjust according to rectType if we are a fit shape mode. Otherwise, the image size is too important to exclude
            if (clipContent == ThemeClipContent.Fit)
                return SubClassId.SubClass.GetRect(rectType, rect, this);
            else
                return rect;
        }

        /// <summary>
        /// Does nothing while no subclass is resolved.
        /// </summary>
        protected void OnSubClassIdChange()
        {
            if (_subClassId.SubClass != null)
            {
                _inAttach = true;
                _subClassId.SubClass.AttachProp(this);
                _inAttach = false;

            }
        }

        /// <summary>
        /// Reports a change to the themeable unless it happens inside AttachProp.
        /// </summary>
        protected override void OnPropValChanged()
        {
            if (!_inAttach)
                _themeable.ThemePropUpdated();
        }
    }

    //*************************************************
    // Theme Prop IDs
    //*************************************************

    public struct ThemeSubClassIdRef
    {
        /// <summary>
        /// Attribute names of the element that Load reads and Save writes.
        /// </summary>
        const string keyGroup = "Group";
        const string keySubGroup = "Subgroup";
        const string keyId = "Id";

        ITheme _theme;
        /// <summary>
        /// Subclass resolved from _theme, ClassType and _subClassId; only QueryThemeForSubClass and
        /// Copy refresh it.
        /// </summary>
        IThemeSubClass _subClass;
        ThemeSubClassId _subClassId;
        /// <summary>
        /// Class type used for the lookup; the implicit conversion from a bare id sets it to
        /// MAX_THEME_CLASS.
        /// </summary>
        public ThemeClassType ClassType;

        /// <summary>
        /// Setting Theme or SubClassId re-resolves SubClass at once.
        /// </summary>
        public ITheme Theme
        {
            get { return _theme; }
            set { _theme = value; QueryThemeForSubClass(); }
        }

        public IThemeSubClass SubClass
        {
            get { return _subClass; }
        }

        public ThemeSubClassId SubClassId
        {
            get { return _subClassId; }
            set { _subClassId = value; QueryThemeForSubClass(); }
        }

        /// <summary>
        /// With a null theme the lookup returns early, so SubClass stays null until Theme is set.
        /// </summary>
        public ThemeSubClassIdRef(ITheme theme, ThemeClassType classType, ThemeSubClassId subClassId)
        {
            _theme = theme;
            ClassType = classType;
            _subClass = null;
            _subClassId = subClassId;
            QueryThemeForSubClass();
        }

        public override string ToString()
        {
            return SubClass.Name;
        }

        public static implicit operator ThemeSubClassId(ThemeSubClassIdRef idRef)
        {
            return idRef.SubClassId;
        }

        /// <summary>
        /// A bare id becomes a ref with no theme, so its SubClass is null.
        /// </summary>
        public static implicit operator ThemeSubClassIdRef(ThemeSubClassId idVal)
        {
            return new ThemeSubClassIdRef(null, ThemeClassType.MAX_THEME_CLASS, idVal);
        }

        /// <summary>
        /// Returns the copy boxed, so callers must unbox it back to ThemeSubClassIdRef.
        /// </summary>
        public object Clone()
        {
            ThemeSubClassIdRef newIdRef = new ThemeSubClassIdRef();
            newIdRef.Copy(this);
            return newIdRef;
        }

        public void Copy(ThemeSubClassIdRef sourceRef)
        {
            // Assigning Theme runs a lookup with this ref's old ClassType and id, but the subclass
            // assignment below replaces that result with the source's.
            Theme = sourceRef.Theme;
            ClassType = sourceRef.ClassType;
            _subClass = sourceRef._subClass;
            _subClassId = sourceRef._subClassId;
        }

        /// <summary>
        /// The defaults passed for absent attributes are Generic, 0 and 0; afterwards the subclass
        /// is looked up again.
        /// </summary>
        public void Load(XPathNavigator node)
        {
            _subClassId.Group = (ThemeSubClassGroup)TextConverter.Enum(typeof(ThemeSubClassGroup),
                node.GetAttribute(keyGroup, string.Empty), ThemeSubClassGroup.Generic);
            _subClassId.SubGroupId = TextConverter.Int(node.GetAttribute(keySubGroup, string.Empty), 0);
            _subClassId.SubClassId = TextConverter.Int(node.GetAttribute(keyId, string.Empty), 0);
            QueryThemeForSubClass();
        }

        public void Save(XmlWriter outputWriter, string nodeName)
        {
            // All three attributes are written, even for the default id.
            outputWriter.WriteStartElement(nodeName);

            outputWriter.WriteAttributeString(keyGroup, _subClassId.Group.ToString());
            outputWriter.WriteAttributeString(keySubGroup, _subClassId.SubGroupId.ToString());
            outputWriter.WriteAttributeString(keyId, _subClassId.SubClassId.ToString());

            outputWriter.WriteEndElement();
        }

        void QueryThemeForSubClass()
        {
            // Without a theme, or when the theme has no class for ClassType, _subClass keeps its
            // previous value.
            if (_theme == null)
                return;

            IThemeClass themeClass = _theme.Classes[ClassType];
            if (themeClass != null)
                _subClass = themeClass.GetSubClass(_subClassId);
        }

    }

    //*************************************************
    // Theme Color
    //*************************************************

    public struct ThemeColorRef : ICloneable
    {
        const string keyColor = "Color";
        const string keyColorIdx = "Idx";
        const string keyColorSubIdx = "SubIdx";

        /// <summary>
        /// _curVal is the resolved color that CurVal and the implicit conversion return; _dfltVal
        /// is what Reset restores; _name caches the theme's name for this color.
        /// </summary>
        Color _curVal;
        Color _dfltVal;
        string _name;

        /// <summary>
        /// When set, Color takes precedence over ColorIdx and ColorSubIdx in UpdateCurVal,
        /// ToString, Load and Save.
        /// </summary>
        public Color? Color;
        public int? ColorIdx;
        public int ColorSubIdx;
        
        public Color CurVal
        {
            get { return _curVal; }
        }

        /// <summary>
        /// The given color is both the explicit value and the default.
        /// </summary>
        public ThemeColorRef(Color color) : this (color, null, 0, color)
        {
        }

        /// <summary>
        /// The default is the given color, or Transparent when none is given; new
        /// ThemeColorRef(null, 3) has theme index 3 and default Transparent.
        /// </summary>
        public ThemeColorRef(Color? color = null, int? colorSetIndex = null, int colorIndex = 0) :
            this(color, colorSetIndex, colorIndex, color.HasValue ? color.Value : System.Drawing.Color.Transparent)
        {
        }

        public ThemeColorRef(Color? color, int? colorIdx, int colorSubIdx, Color dfltVal)
        {
            Color = color;
            ColorIdx = colorIdx;
            ColorSubIdx = colorSubIdx;
            _curVal = _dfltVal = dfltVal;
            _name = null;
        }

        public override string ToString()
        {
            // The theme-supplied name wins. Otherwise an explicit color prints itself, a theme
            // index prints like "Theme Color 3:1", and an unset ref prints "Default".
            if (string.IsNullOrEmpty(_name))
            {
                if (Color.HasValue)
                    return Color.Value.ToString();
                else if (ColorIdx.HasValue)
                    return "Theme Color " + ColorIdx.Value + ":" + ColorSubIdx;
                else
                    return "Default";
            }
            else
                return _name;
        }

        public static implicit operator Color(ThemeColorRef clrRef)
        {
            return clrRef.CurVal;
        }

        public static implicit operator ThemeColorRef(Color clrVal)
        {
            return new ThemeColorRef(clrVal);
        }

        /// <summary>
        /// Clears both sources and restores the default; _name is left as it was.
        /// </summary>
        public void Reset()
        {
            Color = null;
            ColorIdx = null;
            ColorSubIdx = 0;
            _curVal = _dfltVal;
        }

        public object Clone()
        {
            ThemeColorRef newClrRef = new ThemeColorRef();
            newClrRef.Copy(this);
            return newClrRef;
        }

        /// <summary>
        /// The cached _name is not copied, so a copy's ToString uses the value-based text until
        /// UpdateCurVal runs with a theme.
        /// </summary>
        public void Copy(ThemeColorRef sourceRef)
        {
            Color = sourceRef.Color;
            ColorIdx = sourceRef.ColorIdx;
            ColorSubIdx = sourceRef.ColorSubIdx;
            _curVal = sourceRef.CurVal;
            _dfltVal = sourceRef._dfltVal;
        }

        /// <summary>
        /// Resolves CurVal from the explicit color first, then the theme palette entry when a theme
        /// is given, then the parent's current value. If none applies, CurVal keeps its old value.
        /// </summary>
        public void UpdateCurVal(ITheme theme, Nullable<ThemeColorRef> parentRef)
        {
            if (Color != null)
                _curVal = Color.Value;
            else if (theme != null && ColorIdx != null)
            {
                // With a theme and an index, a missing palette entry leaves CurVal unchanged and
                // the parent is not consulted. With a null theme the index is ignored and the
                // parent is used.
                ThemeColor clr = theme.Colors[ColorIdx.Value];
                if (clr != null)
                    _curVal = clr[ColorSubIdx];
            }
            else if (parentRef != null)
                _curVal = parentRef.Value.CurVal;

            // The name is refreshed from the theme even when CurVal did not change.
            if (theme != null)
                _name = theme.ColorName(this);
        }

        public void Load(XPathNavigator node)
        {
            // grab color. If there is no value, assume it's not a set field
            string colorStr = node.GetAttribute(keyColor, string.Empty);
            // XPathNavigator.GetAttribute returns an empty string for a missing attribute, so
            // empty means not set. A Color attribute wins, and then Idx and SubIdx are not read.
            if(colorStr != string.Empty)
                Color = TextConverter.Color(colorStr);
            else
            {
                colorStr = node.GetAttribute(keyColorIdx, string.Empty);
                if(colorStr != string.Empty)
                    ColorIdx = TextConverter.Int(colorStr, 0);

                // SubIdx is read whenever Color is absent and defaults to 0; an absent Idx leaves
                // ColorIdx as it was.
                ColorSubIdx = TextConverter.Int(node.GetAttribute(keyColorSubIdx, string.Empty), 0);
            }
        }

        public void Save(XmlWriter outputWriter, string nodeName)
        {
            // An unset ref writes no element, which Load then treats as unset.
            if (Color == null && ColorIdx == null)
                return;

            outputWriter.WriteStartElement(nodeName);

            if(Color != null)
                outputWriter.WriteAttributeString(keyColor, TextConverter.ToString(Color.Value));
            else if(ColorIdx != null)
            {
                outputWriter.WriteAttributeString(keyColorIdx, ColorIdx.Value.ToString());
                outputWriter.WriteAttributeString(keyColorSubIdx, ColorSubIdx.ToString());
            }

            outputWriter.WriteEndElement();
        }
    }

    //*************************************************
    // Theme String
    //*************************************************

    public struct ThemeStringRef : ICloneable
    {
        const string keyValue = "Value";

        string _curVal;
        string _dfltVal;

        /// <summary>
        /// Explicitly set string, or null when the value comes from the default or a parent.
        /// </summary>
        public string SetVal;

        public string CurVal
        {
            get { return _curVal; }
        }
 
        public ThemeStringRef(string value, string dfltVal)
        {
            SetVal = value;
            _curVal = _dfltVal = dfltVal;
        }

        public override string ToString()
        {
            // An unset value prints as an empty string, unlike the int and enum refs, which print
            // "Default".
            if (SetVal == null)
                return "";
            return SetVal;
        }

        public static implicit operator string(ThemeStringRef stringRef)
        {
            return stringRef.CurVal;
        }

        /// <summary>
        /// A bare string becomes both the set value and the default.
        /// </summary>
        public static implicit operator ThemeStringRef(string stringVal)
        {
            return new ThemeStringRef(stringVal, stringVal);
        }

        public void Reset()
        {
            SetVal = null;
            _curVal = _dfltVal;
        }

        public object Clone()
        {
            ThemeStringRef newStringRef = new ThemeStringRef();
            newStringRef.Copy(this);
            return newStringRef;
        }

        public void Copy(ThemeStringRef sourceRef)
        {
            SetVal = sourceRef.SetVal;
            _curVal = sourceRef._curVal;
            _dfltVal = sourceRef._dfltVal;
        }

        /// <summary>
        /// Set value first, then the parent's current value; otherwise CurVal is left as it was.
        /// </summary>
        public void UpdateCurVal(Nullable<ThemeStringRef> parentRef)
        {
            if (SetVal != null)
                _curVal = SetVal;
            else if (parentRef != null)
                _curVal = parentRef.Value.CurVal;
        }

        public void Load(XPathNavigator node)
        {
            string val = node.GetAttribute(keyValue, string.Empty);
            // An empty or missing Value attribute leaves SetVal untouched, so a stored empty
            // string does not read back as set.
            if (val != string.Empty)
                SetVal = val;
        }

        public void Save(XmlWriter outputWriter, string nodeName)
        {
            if (SetVal == null)
                return;

            outputWriter.WriteStartElement(nodeName);

            outputWriter.WriteAttributeString(keyValue, SetVal);

            outputWriter.WriteEndElement();
        }

    }

    //*************************************************
    // Theme Int
    //*************************************************
    public struct ThemeIntRef : ICloneable
    {
        const string keyValue = "Value";

        int _curVal;
        int _dfltVal;

        /// <summary>
        /// Explicitly set number, or null when unset.
        /// </summary>
        public Nullable<int> SetVal;

        public int CurVal
        {
            get { return _curVal; }
        }

        public ThemeIntRef(Nullable<int> value, int dfltVal)
        {
            SetVal = value;
            _curVal = _dfltVal = dfltVal;
        }

        public override string ToString()
        {
            if (!SetVal.HasValue)
                return "Default";
            // For example, SetVal 12 prints "12 pt".
            return SetVal.Value + " pt";
        }

        public static implicit operator int(ThemeIntRef intRef)
        {
            return intRef.CurVal;
        }

        public static implicit operator ThemeIntRef(int intVal)
        {
            return new ThemeIntRef(intVal, intVal);
        }

        public void Reset()
        {
            SetVal = null;
            _curVal = _dfltVal;
        }

        public object Clone()
        {
            ThemeIntRef newIntRef = new ThemeIntRef();
            newIntRef.Copy(this);
            return newIntRef;
        }

        public void Copy(ThemeIntRef sourceRef)
        {
            SetVal = sourceRef.SetVal;
            _curVal = sourceRef._curVal;
            _dfltVal = sourceRef._dfltVal;
        }

        public void UpdateCurVal(Nullable<ThemeIntRef> parentRef)
        {
            // Set value first, then the parent's current value; otherwise CurVal is unchanged.
            if (SetVal != null)
                _curVal = SetVal.Value;
            else if (parentRef != null)
                _curVal = parentRef.Value.CurVal;
        }

        public void Load(XPathNavigator node)
        {
            string val = node.GetAttribute(keyValue, string.Empty);
            // Only a non-empty attribute sets the value, parsed with 0 as the fallback passed to
            // TextConverter.
            if (val != string.Empty)
                SetVal = TextConverter.Int(val, 0);
        }

        public void Save(XmlWriter outputWriter, string nodeName)
        {
            if (SetVal == null)
                return;

            outputWriter.WriteStartElement(nodeName);

            outputWriter.WriteAttributeString(keyValue, SetVal.Value.ToString());

            outputWriter.WriteEndElement();
        }
    }

    //*************************************************
    // Theme Enum reference
    //*************************************************
    public struct ThemeEnumRef<T> : ICloneable where T : struct
    {
        const string keyValue = "Value";

        T _curVal;
        T _dfltVal;

        public Nullable<T> SetVal;

        public T CurVal
        {
            get { return _curVal; }
        }

        /// <summary>
        /// T is any struct by constraint, but Load and Save handle it as an enum through
        /// TextConverter.Enum and ToString.
        /// </summary>
        public ThemeEnumRef(Nullable<T> value, T dfltVal)
        {
            SetVal = value;
            _dfltVal = _curVal = dfltVal;
        }

        public override string ToString()
        {
            if (!SetVal.HasValue)
                return "Default";
            return SetVal.Value.ToString();
        }

        /// <summary>
        /// Converts to the resolved value, not the set one.
        /// </summary>
        public static implicit operator T(ThemeEnumRef<T> enumRef)
        {
            return enumRef._curVal;
        }

        public static implicit operator ThemeEnumRef<T>(T enumVal)
        {
            return new ThemeEnumRef<T>(enumVal, enumVal);
        }

        public void Reset()
        {
            SetVal = null;
            _curVal = _dfltVal;
        }

        public object Clone()
        {
            ThemeEnumRef<T> newEnumRef = new ThemeEnumRef<T>();
            newEnumRef.Copy(this);
            return newEnumRef;
        }

        public void Copy(ThemeEnumRef<T> sourceRef)
        {
            SetVal = sourceRef.SetVal;
            _curVal = sourceRef.CurVal;
            _dfltVal = sourceRef._dfltVal;
        }

        public void UpdateCurVal(Nullable<ThemeEnumRef<T>> parentRef)
        {
            if (SetVal != null)
                _curVal = SetVal.Value;
            else if (parentRef != null)
                _curVal = parentRef.Value.CurVal;
        }

        public void Load(XPathNavigator node)
        {
            // Unlike the other refs, SetVal is assigned on every call, even without a Value
            // attribute, using 0 as the fallback passed to TextConverter.Enum, so Load never
            // leaves the value unset.
            SetVal = (T)TextConverter.Enum(typeof(T), node.GetAttribute(keyValue, string.Empty), 0);
        }

        public void Save(XmlWriter outputWriter, string nodeName)
        {
            // Writes nothing while unset; otherwise the value is written by its enum name through
            // ToString.
            if (SetVal == null)
                return;

            outputWriter.WriteStartElement(nodeName);

            outputWriter.WriteAttributeString(keyValue, SetVal.Value.ToString());

            outputWriter.WriteEndElement();
        }
    }
}
