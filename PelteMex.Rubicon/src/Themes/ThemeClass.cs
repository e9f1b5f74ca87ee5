using System;
using System.Collections.Generic;
using System.Linq;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// One class of a theme (window, button, ...). It holds the class's default prop, the parts its
    /// subclasses share and its subclasses by group, subgroup and id. A lookup of an id the class
    /// does not hold gives the first subclass added, the class's default look.
    /// </summary>
    public class ThemeClass : IThemeClass
    {
        /// <summary>
        /// Items by number; a number never added gives null, or a new item where the map creates
        /// them.
        /// </summary>
        public class IdMap<T> where T : class
        {
            readonly SortedDictionary<int, T> _items = new SortedDictionary<int, T>();
            readonly Func<int, T> _create;

            internal IdMap(Func<int, T> create)
            {
                _create = create;
            }

            public bool Exists(int id)
            {
                return _items.ContainsKey(id);
            }

            public T this[int id]
            {
                get
                {
                    T item;
                    if (!_items.TryGetValue(id, out item) && _create != null)
                    {
                        item = _create(id);
                        _items.Add(id, item);
                    }
                    return item;
                }
                internal set { _items[id] = value; }
            }

            public IEnumerable<T> Values
            {
                get { return _items.Values; }
            }
        }

        public class Group
        {
            public Group(ThemeClass themeClass)
            {
                Class = themeClass;
                SubGroups = new IdMap<SubGroup>(id => new SubGroup(this));
            }

            public ThemeClass Class { get; private set; }

            public IdMap<SubGroup> SubGroups { get; private set; }
        }

        public class SubGroup
        {
            public SubGroup(Group group)
            {
                Group = group;
                SubClasses = new IdMap<ThemeSubClass>(null);
            }

            public Group Group { get; private set; }

            public IdMap<ThemeSubClass> SubClasses { get; private set; }
        }

        protected Theme _theme;
        protected ThemeProp _prop;
        protected string _name;
        protected Type _objectType;
        protected bool _supportsStyleSet;
        protected List<ThemePart> _partList = new List<ThemePart>();
        protected ThemeIndexCollection<ThemePart> _parts;
        protected List<ThemeSubClass> _subClassList = new List<ThemeSubClass>();

        readonly IdMap<Group> _groups;

        /// <summary>
        /// The class's prop starts from the theme's font, so every subclass that sets no font of
        /// its own shows the theme's.
        /// </summary>
        public ThemeClass(Theme theme, Type objectType, string name, ThemeClass parentClass = null)
        {
            _theme = theme;
            _objectType = objectType;
            _name = name;
            _parts = new ThemeIndexCollection<ThemePart>(_partList);
            _groups = new IdMap<Group>(id => new Group(this));

            _prop = new ThemeProp(theme, parentClass == null ? null : parentClass._prop);
            if (parentClass == null && theme != null)
            {
                _prop.FontFamily = theme.FontFamily;
                _prop.FontSize = theme.FontSize;
                _prop.FontColor = theme.FontColor;
                _prop.FontBgColor = theme.FontBgColor;
                _prop.FontStyle = theme.FontStyle;
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public Type ObjectType
        {
            get { return _objectType; }
        }

        public Theme Theme
        {
            get { return _theme; }
        }

        public ThemeProp Prop
        {
            get { return _prop; }
        }

        public bool SupportsStyleSet
        {
            get { return _supportsStyleSet; }
        }

        public IdMap<Group> Groups
        {
            get { return _groups; }
        }

        public ThemeIndexCollection<ThemePart> Parts
        {
            get { return _parts; }
        }

        ThemeIndexCollection<IThemePart> IThemeClass.Parts
        {
            get { return new ThemeIndexCollection<IThemePart>(_partList.Cast<IThemePart>().ToList()); }
        }

        public IEnumerable<ThemeSubClass> SubClasses
        {
            get { return _subClassList; }
        }

        protected void AddSubClass(ThemeSubClass subClass)
        {
            AddSubClass(subClass, false);
        }

        /// <summary>
        /// Files the subclass under its id. An id already held keeps its first subclass unless
        /// replace is given.
        /// </summary>
        protected void AddSubClass(ThemeSubClass subClass, bool replace)
        {
            ThemeSubClassId id = subClass.Id;
            SubGroup subGroup = _groups[(int)id.Group].SubGroups[id.SubGroupId];
            ThemeSubClass existing = subGroup.SubClasses[id.SubClassId];
            if (existing != null)
            {
                if (!replace)
                    return;
                _subClassList.Remove(existing);
            }
            subGroup.SubClasses[id.SubClassId] = subClass;
            _subClassList.Add(subClass);
        }

        /// <summary>
        /// A property group id of a class that supports style sets is looked up in the theme's
        /// style set subclasses.
        /// </summary>
        public virtual ThemeSubClass GetSubClass(ThemeSubClassId id)
        {
            if (_supportsStyleSet && id.Group == ThemeSubClassGroup.PropertyGroup && _theme != null &&
                _theme.SubClassGroup != null && _theme.SubClassGroup.Class != this)
            {
                return _theme.SubClassGroup.Class.GetSubClass(id);
            }

            if (_groups.Exists((int)id.Group))
            {
                Group group = _groups[(int)id.Group];
                if (group.SubGroups.Exists(id.SubGroupId))
                {
                    ThemeSubClass subClass = group.SubGroups[id.SubGroupId].SubClasses[id.SubClassId];
                    if (subClass != null)
                        return subClass;
                }
            }
            return _subClassList.Count > 0 ? _subClassList[0] : null;
        }

        IThemeSubClass IThemeClass.GetSubClass(ThemeSubClassId id)
        {
            return GetSubClass(id);
        }

        /// <summary>
        /// Works out the class's, its parts' and its subclasses' current values again, after the
        /// theme's palette changed.
        /// </summary>
        public virtual void UpdateCurVal()
        {
            _prop.UpdateCurVal();
            foreach (ThemePart part in _partList)
            {
                if (part != null)
                    part.UpdateCurVal();
            }
            foreach (ThemeSubClass subClass in _subClassList)
                subClass.UpdateCurVal();
        }
    }
}
