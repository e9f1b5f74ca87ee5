/*
 * Defines an abstract theme model built from three parts: an array of theme classes indexed by
 * class type, a list of style sets that each hold colors and property groups, and a static shape
 * collection shared by all themes. A private generic class turns each named property of the
 * property groups into a drawable sub class. FinalizeSubClasses creates those sub classes, and
 * UpdateSubClassProps copies the current style set's values into them. Changing CurStyleSet reruns
 * that copy and then refreshes current values on every non-null class.
 * ThemeStyleSet.GeneratePropertySet combines each setup property with a list of color indexes to
 * produce the named properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Themes;
using PelteMex.Core;
using Common.Base.DataTypes;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Atom;
using System.Linq;

namespace PelteMex.Rubicon.Themes
{
	/// <summary>
	/// A template for generated properties; its Name becomes the suffix of each generated property
	/// name.
	/// </summary>
	public class ThemePropSetup : ThemeProp
	{
		public string Name;
		public ThemePropSetup(Theme theme, ThemeProp parent = null) : base(theme, parent)
		{
		}
	}

	public abstract class Theme : ITheme
	{
		/// <summary>
		/// The generic class holds one sub class per generated property, and its constructor
		/// switches on style-set support.
		/// </summary>
		private class PropClass : ThemeClass
		{
			public PropClass(Theme theme) : base(theme, null, "Generic")
			{
				_supportsStyleSet = true;
			}

			public void AddSubClass(ThemeSubClass subClass)
			{
				// Calls the base two-argument AddSubClass with its flag fixed to true.
				AddSubClass(subClass, true);
			}
		}

		private class PropSubClass : ThemeSubClass
		{
			/// <summary>
			/// Each sub class owns one part at index DefaultPart. It takes values only when prop is
			/// non-null; FinalizeSubClasses passes null and fills the values later through
			/// UpdateProp.
			/// </summary>
			public PropSubClass(ThemeClass themeClass, string name, ThemeSubClassId id, ThemeProp prop) :
						base(themeClass, name, id)
			{
				_partList.Add((ThemePart)new DefaultPart(this));
				if (prop != null)
				{
					UpdateProp(_name, prop);
				}
			}

			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// All drawing goes through the single default part.
				_partList[(int)Part.DefaultPart].Draw(drawer, rect, props, state);
			}

			/// <summary>
			/// The name is always replaced, but values are copied only for a non-null prop. The
			/// copy is refreshed with UpdateCurVal and then passed on to the default part.
			/// </summary>
			internal void UpdateProp(string name, ThemeProp prop)
			{
				_name = name;
				if (prop != null)
				{
					_prop.Copy(prop);
					_prop.UpdateCurVal();
					if (_partList[(int)Part.DefaultPart] != null)
					{
						_partList[(int)Part.DefaultPart].UpdateProp(prop);
					}
				}
			}

			private class DefaultPart : ThemePart
			{
				public DefaultPart(ThemeSubClass subClass) : base(subClass, "PropSubClassDefaultPart")
				{
				}

				public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
				{
					// Draws with the part's own property copy together with the caller's props and
					// state.
					ThemeHelper.DrawThemeShape(drawer, rect, _prop, props, state);
				}
			}

            private enum Part
			{
				DefaultPart
			};
		}

		/// <summary>
		/// A read-only view over the owning theme's class array; it stores no classes of its own.
		/// </summary>
		public class ClassCollection : IClassCollection
		{
			private ClassCollection() { }
			internal ClassCollection(Theme theme)
			{
				_owner = theme;
			}

			public int Count
			{
				// Counts slots, empty ones included, so for a constructed theme it equals
				// ThemeClassType.TypeCount.
				get { return _owner._classArray.Length; }
			}

			public IEnumerator GetEnumerator()
			{
				return _owner._classArray.GetEnumerator();
			}

			IThemeClass IClassCollection.this[ThemeClassType themeClass]
			{
				get { return this[themeClass]; }
			}

			public ThemeClass this[ThemeClassType themeClass]
			{
				get
				{
					// A type at or beyond TypeCount or the array length yields null, and so does
					// an empty slot.
					if ((int)themeClass < _owner._classArray.Length && (int)themeClass < (int)ThemeClassType.TypeCount)
					{
						return _owner._classArray[(int)themeClass];
					}
					return null;
				}
			}

			public ThemeClass this[Type type]
			{
				get
				{
					// This returns the first class whose type matches or derives from the given
					// type, so array order decides ties. An empty slot here is skipped.
					foreach (ThemeClass themeClass in _owner._classArray)
					{
						if (themeClass != null && (themeClass.ObjectType == type || themeClass.ObjectType.IsSubclassOf(type)))
						{
							return themeClass;
						}
					}
					return null;
				}
			}

			private Theme _owner;
		}

		/// <summary>
		/// A named property entry. The constructor copies the given values into a ThemeProp it
		/// creates itself.
		/// </summary>
		public class Property
		{
			private string _name;
			private ThemePropertyGroup _group;
			private ThemeProp _prop;

			private Property() { }
			public Property(string name, ThemePropertyGroup group, ThemeProp prop)
			{

				_name = name;
				_group = group;
				_prop = new ThemeProp(prop.Theme, null);
				if (prop != null)
				{
					_prop.Copy(prop);
				}
			}

			public string Name
			{
				get { return _name; }
			}
			public ThemePropertyGroup Group
			{
				get { return _group; }
			}
			public ThemeProp ThemeProp
			{
				get { return _prop; }
			}
		}

		/************* Theme public members ******************/
		IClassCollection ITheme.Classes
		{
			get { return _classes; }
		}

		public ClassCollection Classes
		{
			get { return _classes; }
		}

		public ThemeIndexCollection<ThemeColor> Colors
		{
			// Colors and PropertyGroups follow the current style set, so they switch when
			// CurStyleSet changes.
			get { return StyleSets[_curStyleSet].Colors; }
		}

		public ThemeIndexCollection<ThemePropertyGroup> PropertyGroups
		{
			get { return StyleSets[_curStyleSet].PropertyGroups; }
		}

		public ThemeIndexCollection<ThemeStyleSet> StyleSets
		{
			get { return _styleSets; }
		}

		public ThemeShapeCollection Shapes
		{
			get { return _shapes; }
		}

		public int CurStyleSet
		{
			get { return _curStyleSet; }
			set
			{
				// Out-of-range values fall back to 0; for example, with two style sets, setting 5
				// selects style set 0.
				if (value < 0 || value >= _styleSetList.Count)
				{
					value = 0;
				}
				// Refreshes only on a real change. The new values are copied into the sub classes
				// before current values are recomputed.
				if (_curStyleSet != value)
				{
					_curStyleSet = value;

					UpdateSubClassProps();
					UpdateCurVal();
				}
			}
		}

		public Guid UniqueID
		{
			get { return _uniqueID; }
		}

		public virtual string FriendlyName
		{
			get { return "";}
		}

		public virtual bool UserAccessible
		{
			get { return true; }
		}

		public virtual string FontFamily
		{
			get
			{
				return "Verdana";
			}
		}
		public virtual int FontSize
		{
			get
			{
				return 10;
			}
		}
		public virtual Color FontColor
		{
			get
			{
				return Color.Black;
			}
		}
		public virtual Color FontBgColor
		{
			get
			{
				return Color.Transparent;
			}
		}
		public virtual AtomFontStyle FontStyle
		{
			get
			{
				return AtomFontStyle.Regular;
			}
		}
		public TextFormatting DefaultTextFormatting
		{
			get
			{
				return _defaultTextFormatting;
			}
		}


		/************* Theme public functions ******************/
		private Theme() {}
		public Theme(Theme parentTheme)
		{
			_parent = parentTheme;
			// One slot per class type; every slot starts out null.
			_classArray = new ThemeClass[(int)ThemeClassType.TypeCount];
			_classes = new ClassCollection(this);
			_styleSetList = new List<ThemeStyleSet>();
			_styleSets = new ThemeIndexCollection<ThemeStyleSet>(_styleSetList);

			_themeClass = new PropClass(this);

			SubClassGroup = new ThemeClass.Group(_themeClass);
			// The shape list is static, so only the first theme constructed loads the shapes and
			// later themes share them.
			if (_shapeList == null)
			{
				_shapeList = new List<ThemeShape>();
				_shapes = new ThemeShapeCollection(_shapeList);
				ThemeShapeLoader.LoadShapes(_shapeList);
			}

			// Built from virtual font members, which run here before any derived constructor body.
			// Overrides therefore cannot rely on fields that a derived constructor sets.
			_defaultTextFormatting = new TextFormatting(new FontDescr(FontFamily, FontSize, FontStyle), FontColor, FontBgColor);
		}

		/// <summary>
		/// Precedence: an explicit color wins, then an indexed theme color with an optional
		/// variation, and otherwise the result is Default.
		/// </summary>
		public string ColorName(ThemeColorRef clrRef)
		{
			if (clrRef.Color != null)
			{
				return ((Color)clrRef.Color).ToString();
			}
			if (clrRef.ColorIdx != null)
			{
				ThemeColor themeColor = Colors[(int)clrRef.ColorIdx];
				string name = themeColor.Name;
				// Sub index 0 means the base color, and n > 0 selects variation n-1. Example: a
				// change of +20 on color Accent gives 'Accent 20% Lighter', and -20 gives 'Accent
				// 20% Darker'.
				if (clrRef.ColorSubIdx > 0)
				{
					int perc = themeColor.Variations[clrRef.ColorSubIdx - 1].PercChange;
					if (perc > 0)
					{
						name = name + " " + perc + "% Lighter";
					}
					else
					{
						System.Diagnostics.Debug.Assert(clrRef.ColorSubIdx >= 0);
						name = name + " " + (-perc) + "% Darker";
					}
				}
				return name;
			}
			return "Default";
		}

		/************* Theme protected members and functions ******************/
		protected void FinalizeSubClasses()
		{
			// Walks each style set and adds sub classes for slots the generic class lacks. Once a
			// missing group or property is found, every later property in that style set is added
			// as well. Slots are keyed by group and property index, so style sets with the same
			// layout share sub classes.
			ThemeClass.Group group = _themeClass.Groups[(int)ThemeSubClassGroup.PropertyGroup];
			ThemeClass.SubGroup subGroup = null;

			foreach (var styleSet in _styleSetList)
			{
				bool first = false;
				for (int pgIdx = 0; pgIdx < styleSet.PropertyGroups.Count; pgIdx++)
				{
					var propGroup = styleSet.PropertyGroups[pgIdx];
					// A missing sub group switches on adding mode; otherwise the existing sub
					// group is fetched so its properties can be checked.
					if (!first && !group.SubGroups.Exists(pgIdx))
					{
						first = true;
					}
					else if (!first)
					{
						subGroup = group.SubGroups[pgIdx];
					}

					for (int propIdx = 0; propIdx < propGroup.Properties.Count; propIdx++)
					{
						if (!first && !subGroup.SubClasses.Exists(propIdx))
						{
							first = true;
						}
						if (first)
						{
							Property prop = propGroup.Properties[propIdx];
							ThemeSubClassId id = new ThemeSubClassId(ThemeSubClassGroup.PropertyGroup, pgIdx, propIdx);
							// Created without values; the UpdateSubClassProps call below fills
							// them from the current style set.
							_themeClass.AddSubClass(new PropSubClass(_themeClass, prop.Name, id, null));
						}
					}
				}
			}

			UpdateSubClassProps();
		}

		private void UpdateCurVal()
		{
			for (int curClass = 0; curClass < _classArray.Length; curClass++)
			{
				if (_classArray[curClass] != null)
				{
					_classArray[curClass].UpdateCurVal();
				}
			}
		}

		/// <summary>
		/// Copies each property of the current style set into the sub class at the same group and
		/// property index. The cast expects FinalizeSubClasses to have created those sub classes.
		/// </summary>
		private void UpdateSubClassProps()
		{
			ThemeClass.Group group = _themeClass.Groups[(int)ThemeSubClassGroup.PropertyGroup];
			ThemeClass.SubGroup subGroup = null;
			ThemeStyleSet styleSet = StyleSets[_curStyleSet];

			for (int pgIdx = 0; pgIdx < styleSet.PropertyGroups.Count; pgIdx++)
			{
				var propGroup = styleSet.PropertyGroups[pgIdx];
				subGroup = group.SubGroups[pgIdx];
				for (int propIdx = 0; propIdx < propGroup.Properties.Count; propIdx++)
				{
					Property prop = propGroup.Properties[propIdx];
					((PropSubClass)subGroup.SubClasses[propIdx]).UpdateProp(prop.Name, prop.ThemeProp);
				}
			}
		}

		/************* Theme protected and private members ******************/
		protected Theme _parent;
		protected ThemeClass[] _classArray;
		protected List<ThemeStyleSet> _styleSetList;
		/// <summary>
		/// Static and shared by every theme; it is loaded once in the constructor.
		/// </summary>
		protected static List<ThemeShape> _shapeList;
		protected int _curStyleSet;
		protected Guid _uniqueID;
		protected ClassCollection _classes;
		protected ThemeIndexCollection<ThemeStyleSet> _styleSets;
		protected static ThemeShapeCollection _shapes;
		protected TextFormatting _defaultTextFormatting;

		private PropClass _themeClass;

		internal ThemeClass.Group SubClassGroup;
	}

	public class ThemeStyleSet
	{
		public string Name
		{
			get { return _name; }
		}
		public ThemeIndexCollection<ThemeColor> Colors
		{
			get { return _colors; }
		}
		public ThemeIndexCollection<ThemePropertyGroup> PropertyGroups
		{
			get { return _propGroups; }
		}

		public ThemeStyleSet(Theme owner, string name, ThemeColor[] colors)
		{
			_owner = owner;
			_name = name;

			_colorList = new List<ThemeColor>();
			_colors = new ThemeIndexCollection<ThemeColor>(_colorList);
			_propGroupList = new List<ThemePropertyGroup>();
			_propGroups = new ThemeIndexCollection<ThemePropertyGroup>(_propGroupList);

			foreach (ThemeColor color in colors)
			{
				_colorList.Add(color);
			}
		}
		public ThemeStyleSet(Theme owner, string name, ThemeColor[] colors, int[] propClrIdx, ThemePropSetup[] props)
			: this(owner, name, colors)
		{
			GeneratePropertySet(propClrIdx, props);
		}

		/// <summary>
		/// Replaces all existing groups with one group per setup, each holding one property per
		/// color index. Example: 3 setups and 2 color indexes give 3 groups of 2 properties each.
		/// </summary>
		public void GeneratePropertySet(int[] clrSetIdx, ThemePropSetup[] props)
		{
			_propGroupList.Clear();
			ThemePropertyGroup propGrp;

			// One scratch prop is reused across iterations. Each added Property copies it into its
			// own ThemeProp.
			ThemeProp setProp = new ThemeProp(_owner, null);
			for (int propIdx = 0; propIdx < props.Length; propIdx++)
			{
				propGrp = new ThemePropertyGroup("");
				_propGroupList.Add(propGrp);

				setProp.Copy(props[propIdx]);
				for (int i = 0; i < clrSetIdx.Length; i++)
				{
					int clrIdx = clrSetIdx[i];
					// Only colors that already refer to a theme color index are retargeted, and
					// they keep their sub index. Explicit colors are left as they are.
					if (setProp.BgColor.ColorIdx != null)
					{
						setProp.BgColor = new ThemeColorRef(null, clrIdx, setProp.BgColor.ColorSubIdx);
					}
					if (setProp.BgGradientColor.ColorIdx != null)
					{
						setProp.BgGradientColor = new ThemeColorRef(null, clrIdx, setProp.BgGradientColor.ColorSubIdx);
					}
					if (setProp.BorderColor.ColorIdx != null)
					{
						setProp.BorderColor = new ThemeColorRef(null, clrIdx, setProp.BorderColor.ColorSubIdx);
					}

					// Naming example: color Accent and setup Border give 'Accent - Border'.
					propGrp.Properties.Add(Colors[clrIdx].Name + " - " + props[propIdx].Name, setProp);
				}
			}
		}

		protected string _name;
		protected List<ThemeColor> _colorList;
		protected List<ThemePropertyGroup> _propGroupList;
		protected ThemeIndexCollection<ThemeColor> _colors;
		protected ThemeIndexCollection<ThemePropertyGroup> _propGroups;
		protected Theme _owner;
	}

	public class ThemePropertyGroup
	{
		public class PropertyCollection : ThemeIndexCollection<Theme.Property>
		{
			internal PropertyCollection(ThemePropertyGroup owner, List<Theme.Property> list)
				: base(list)
			{
				_owner = owner;
			}

			internal void Add(string name, ThemeProp prop)
			{
				// Each entry is bound to the group that owns this collection.
				_list.Add(new Theme.Property(name, _owner, prop));
			}

			private ThemePropertyGroup _owner;
		}

		public string Name
		{
			get { return _name; }
		}
		public PropertyCollection Properties
		{
			get { return _props; }
		}

		private ThemePropertyGroup() {}
		public ThemePropertyGroup(string name)
		{
			_name = name;
			_propList = new List<Theme.Property>();
			_props = new PropertyCollection(this, _propList);
		}

		private List<Theme.Property> _propList;
		private string _name;
		private PropertyCollection _props;
	}

	public class ThemeShapeCollection
	{
		public ThemeShapeCollection(List<ThemeShape> list)
		{
			_list = list;
		}

		public ThemeShape this[ShapeType shapeType]
		{
			get
			{
				// An out-of-range shape type falls back to the first shape, and only an empty list
				// gives null.
				int idx = (int)shapeType;
				if (idx < 0 || idx >= _list.Count)
				{
					if (_list.Count > 0)
					{
						idx = 0;
					}
					else
					{
						return null;
					}
				}
				return _list[idx];
			}
		}
		public int Count
		{
			get { return _list.Count; }
		}

		public int FindIdx(string shapeName)
		{
            for (int i = 0; i < Count; i++)
            {
                // Case-insensitive match; the first match wins, and -1 means none was found.
                if (String.Compare(_list[i].Name, shapeName, true) == 0)
                {
                    return i;
                }
            }
            return -1;
		}

		/// <summary>
		/// Same case-insensitive search as FindIdx, but returns the shape itself or null.
		/// </summary>
		public ThemeShape Find(string shapeName)
		{
			for (int i = 0; i < Count; i++)
			{
				ThemeShape shape = _list[i];
				if (String.Compare(shape.Name, shapeName, true) == 0)
				{
					return shape;
				}
			}
			return null;
		}

		protected List<ThemeShape> _list;
	}

	public class ThemeClassWithStyleSet : ThemeClass
	{
		public ThemeClassWithStyleSet(Theme theme, Type objectType, string name)
			: base(theme, objectType, name)
		{
		}
	}
}
